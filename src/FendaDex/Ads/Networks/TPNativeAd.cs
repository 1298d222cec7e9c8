/*
 * Component that holds a native ad object and attaches itself under a parent, keeping its local
 * transform values.
 */
using UnityEngine;

namespace FendaDex.Ads.Networks
{
	public class TPNativeAd : MonoBehaviour
	{
		internal NativeAdObjectWrapper NativeAd { get; private set; }

		internal void Set(NativeAdObjectWrapper nativeAd, Transform adParent)
		{
			NativeAd = nativeAd;
			transform.SetParent(adParent, false);
		}
	}
}
