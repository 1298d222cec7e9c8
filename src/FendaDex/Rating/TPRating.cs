/*
 * Handles the two rating prompt buttons. Rate stores a rated flag in TPPlayerPrefs, sends a "rate"
 * analytics event and opens the app's store page. Later adds one to a stored press count and sends
 * a "later" event.
 */
using FendaDex.Persistence;
using UnityEngine;

namespace FendaDex.Rating
{
    public class TPRating
    {
        private const string RATED_KEY = "tp_rating_rated";
        private const string LATER_COUNT_KEY = "tp_rating_later";
        private const string GOOGLE_STORE_URL = "market://details?id=";
        private const string APPLE_STORE_URL = "itms-apps://itunes.apple.com/app/";

        public bool HasRated
        {
            get { return TPPlayerPrefs.Get(RATED_KEY, false); }
        }

        public void RateButton()
        {
            TPPlayerPrefs.Set(RATED_KEY, true);
            new TPRatingAnalytics("rate").Submit();
            // Apple builds get the Apple store scheme, and every other store gets the Google Play
            // scheme; the application identifier is appended to either.
            string storeUrl = TPBuildInfo.GetCurrentStore() == Store.apple ? APPLE_STORE_URL : GOOGLE_STORE_URL;
            Application.OpenURL(storeUrl + Application.identifier);
        }

        public void LaterButton()
        {
            TPPlayerPrefs.Set(LATER_COUNT_KEY, TPPlayerPrefs.Get(LATER_COUNT_KEY, 0) + 1);
            new TPRatingAnalytics("later").Submit();
        }
    }
}
