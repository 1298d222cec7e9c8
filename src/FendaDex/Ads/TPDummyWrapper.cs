/*
 * Implements the incentivized and native ad wrapper interfaces with local timers, coroutines and a
 * scene object. Init must run first, because it creates the TPIncentivizedDummyAd and the shared
 * native ad object that later calls use. For incentivized ads, PrepareAd marks a context available
 * after a timer, and ShowAd uses up that availability, raises Opened and Started, and then shows
 * the scene object. That object's callback raises Ended and Closed. For native ads, preparing
 * starts three image-loading coroutines, and a per-context counter marks the context available
 * once all three have finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FendaDex.Ads.Networks;
using FendaDex.Ads.Networks.Wrappers;
using UnityEngine;

namespace FendaDex.Ads
{
	public class TPDummyWrapper : IIncentivizedAdNetworkWrapper, INativeAdNetworkWrapper
	{
		public const string NETWORK_ID = "dummy";

		/// <summary>
		/// Delay between an incentivized prepare and availability. The first prepare waits 2
		/// seconds and later ones wait 15. firstTimeLoaded is only set when a timer fires, so
		/// prepares issued before then all use the 2-second delay.
		/// </summary>
		private const float DUMMY_PREPARE_DELAY = 15f;
		private const float DUMMY_PREPARE_DELAY_FIRST_TIME = 2f;
		private const string DUMMY_PREFAB_PATH = "DummyAd";

		private readonly HashSet<AdContextKey> incentivizedAdAvailableContexts = new HashSet<AdContextKey>();
		/// <summary>
		/// Number of image-loading coroutines still running for each context.
		/// </summary>
		private readonly Dictionary<AdContextKey, int> nativeMutex = new Dictionary<AdContextKey, int>();

		private TPIncentivizedDummyAd incentivizedDummyAd;

		private bool firstTimeLoaded;
		private bool availableDummyNative;
		private NativeAdObjectWrapper nativeAd;
		/// <summary>
		/// A missing key means the context has never been queried or prepared.
		/// </summary>
		private Dictionary<AdContextKey, bool> nativeAvailability = new Dictionary<AdContextKey,bool>();

		public string NetworkId { get { return NETWORK_ID; } }

		private INativeAdNetworkWrapper ThisNative { get { return this; } }

		private IIncentivizedAdNetworkWrapper ThisIncentivized { get { return this; } }

		#region INativeAdNetworkWrapper implementation

		/// <summary>
		/// The first query for a context stores false, raises the availability event and starts
		/// loading. Later queries only return the stored value.
		/// </summary>
		bool INativeAdNetworkWrapper.HasAvailableAd(AdContextKey context)
		{
			if (nativeAvailability.ContainsKey(context))
				return nativeAvailability[context];

			SetNativeAvailability(context, false);
			ThisNative.PrepareAd(context);

			return false;
		}

		TPNativeAd INativeAdNetworkWrapper.ShowAd(AdContextKey context, TPNativeAd adPrefab, Transform adParent)
		{
			// Every shown ad binds to the single shared nativeAd. The context is then marked
			// unavailable and reloaded, so it reads available again only after the images finish
			// loading.
			TPNativeAd adInstance = UnityEngine.Object.Instantiate(adPrefab);
			adInstance.Set(nativeAd, adParent);

			SetNativeAvailability(context, false);
			ThisNative.PrepareAd(context);

			return adInstance;
		}

		void INativeAdNetworkWrapper.PrepareAd(AdContextKey context)
		{
			// nativeAd must already exist, which InitNative guarantees. The three image-loading
			// enumerators are created here and each one runs as its own coroutine.
			LoadAssetsAsync(context,
				nativeAd.AdObject.LoadIconImage(nativeAd.AdObject.IconImageURL),
				nativeAd.AdObject.LoadCoverImage(nativeAd.AdObject.CoverImageURL),
				nativeAd.AdObject.LoadAdChoicesImage(nativeAd.AdObject.AdChoicesImageURL));
		}

		private void InitNative()
		{
			nativeAd = new NativeAdObjectWrapper("defaultnative");
			ThisNative.PrepareAd(AdContextKey.DefaultContext);
		}

		private void LoadAssetsAsync(AdContextKey context, params IEnumerator[] routines)
		{
			// The counter starts at the number of routines, 3 here, and each finished routine
			// counts it down: 3, 2, 1, 0. Preparing again before that resets the count.
			nativeMutex[context] = routines.Length;
			foreach (var routine in routines)
			{
				TPApp.CoroutineManager.StartCoroutine(LoadAssetAsync(context, routine));
			}
		}

		private IEnumerator LoadAssetAsync(AdContextKey context, IEnumerator routine)
		{
			// Yielding an IEnumerator inside a Unity coroutine runs it as a nested coroutine and
			// waits until it ends.
			yield return routine;

			nativeMutex[context]--;
			if (nativeMutex[context] > 0) yield break;

			SetNativeAvailability(context, true);
		}

		private void SetNativeAvailability(AdContextKey context, bool available)
		{
			// The native event is raised on every call, even when the value is unchanged.
			nativeAvailability[context] = available;

			if (NativeAdAvailabilityChanged != null)
				NativeAdAvailabilityChanged(this, new AdAvailabilityChangedEventArgs(context, available));
		}

		public event EventHandler<AdAvailabilityChangedEventArgs> NativeAdAvailabilityChanged;

		#endregion

		#region IIncentivizedAdNetworkWrapper implementation

		/// <summary>
		/// Incentivized setup runs before native setup, and InitNative immediately starts loading
		/// images for DefaultContext.
		/// </summary>
		public void Init()
		{
			InitIncentivized();
			InitNative();
		}

		private void InitIncentivized()
		{
			// An existing TPIncentivizedDummyAd in the scene is reused. Otherwise the "DummyAd"
			// resource is instantiated and kept across scene loads with DontDestroyOnLoad.
			incentivizedDummyAd = UnityEngine.Object.FindObjectOfType<TPIncentivizedDummyAd>();

			if (incentivizedDummyAd != null)
				return;

			var dummyPrefab = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(DUMMY_PREFAB_PATH));
			UnityEngine.Object.DontDestroyOnLoad(dummyPrefab);

			incentivizedDummyAd = dummyPrefab.GetComponentInChildren<TPIncentivizedDummyAd>();
		}

		public event EventHandler<AdAvailabilityChangedEventArgs> IncentivizedAdAvailabilityChanged;

		public event EventHandler<IncentivizedAdClosedEventArgs> IncentivizedAdClosed;

		public event EventHandler IncentivizedAdOpened;

		public event EventHandler IncentivizedAdStarted;

		public event EventHandler IncentivizedAdEnded;

		/// <summary>
		/// Returns without raising events when the context is not available. Availability is
		/// cleared before the ad opens and nothing prepares it again here, so a new PrepareAd is
		/// needed before the next show.
		/// </summary>
		void IIncentivizedAdNetworkWrapper.ShowAd(AdContextKey contextKey)
		{
			FenleLix.Log("Show Dummy Ad");

			if (!ThisIncentivized.HasAvailableAd(contextKey))
				return;

			SetIncentivizedAdAvailability(contextKey, false);

			if (IncentivizedAdOpened != null)
				IncentivizedAdOpened(this, EventArgs.Empty);

			if (IncentivizedAdStarted != null)
				IncentivizedAdStarted(this, EventArgs.Empty);

			incentivizedDummyAd.Show(contextKey, IncentivizedAdShowCallback);
		}

		bool IIncentivizedAdNetworkWrapper.HasAvailableAd(AdContextKey contextKey)
		{
			FenleLix.Log("Has Available Dummy Ad");
			return incentivizedAdAvailableContexts.Contains(contextKey);
		}

		void IIncentivizedAdNetworkWrapper.PrepareAd(AdContextKey contextKey)
		{
			FenleLix.Log("Prepare Dummy Ad");
			TPTimer.RunWithDelay(firstTimeLoaded ? DUMMY_PREPARE_DELAY : DUMMY_PREPARE_DELAY_FIRST_TIME, () =>
			{
				firstTimeLoaded = true;
				SetIncentivizedAdAvailability(contextKey, true);
			});
		}

		private void SetIncentivizedAdAvailability(AdContextKey contextKey, bool available)
		{
			bool valueChanged;

			// HashSet Add and Remove return whether the set changed, so the event fires only when
			// availability actually changes.
			if (available)
				valueChanged = incentivizedAdAvailableContexts.Add(contextKey);
			else
				valueChanged = incentivizedAdAvailableContexts.Remove(contextKey);

			if (valueChanged && IncentivizedAdAvailabilityChanged != null)
				IncentivizedAdAvailabilityChanged(this, new AdAvailabilityChangedEventArgs(contextKey, available));
		}

		/// <summary>
		/// Ended is raised before Closed, and success is passed on as GiveReward.
		/// </summary>
		private void IncentivizedAdShowCallback(AdContextKey context, bool success)
		{
			if (IncentivizedAdEnded != null)
				IncentivizedAdEnded(this, EventArgs.Empty);

			if (IncentivizedAdClosed != null)
				IncentivizedAdClosed(this, new IncentivizedAdClosedEventArgs(context, success));
		}

		string IIncentivizedAdNetworkWrapper.CheckNetworkIntegration()
		{
			return "Dummy Wrapper checked.";
		}

		#endregion
	}
}
