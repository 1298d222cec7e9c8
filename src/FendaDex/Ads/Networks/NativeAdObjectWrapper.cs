/*
 * Holds an Audience Network NativeAd built from the given id; only the constructor assigns it.
 */
using AudienceNetwork;

namespace FendaDex.Ads.Networks {
    class NativeAdObjectWrapper {
        public NativeAdObjectWrapper(string id) {
            AdObject = new NativeAd (id);
        }
        public NativeAd AdObject {
            get;
            private set;
        }
    }
}
