// Stand-in for Audience Network's NativeAd (ads: plain, no ads): it never loads, so it has no image URLs and its image loads end at once.
using System.Collections;
using UnityEngine;

namespace AudienceNetwork
{
    public sealed class NativeAd
    {
        public NativeAd(string placementId)
        {
            Debug.Log("[AudienceNetwork] NativeAd(" + placementId + ")");
        }

        public string IconImageURL
        {
            get { return null; }
        }

        public string CoverImageURL
        {
            get { return null; }
        }

        public string AdChoicesImageURL
        {
            get { return null; }
        }

        public IEnumerator LoadIconImage(string url)
        {
            yield break;
        }

        public IEnumerator LoadCoverImage(string url)
        {
            yield break;
        }

        public IEnumerator LoadAdChoicesImage(string url)
        {
            yield break;
        }
    }
}
