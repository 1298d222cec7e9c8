/*
 * Picks the localization key to look up, adding a plural suffix whenever a count other than one is
 * given.
 */
namespace FendaDex
{
    public static class TPLocalizationUtils
    {
        private const string PLURAL_SUFFIX = "_plural";

        public static string GetLocaleKey(string key)
        {
            return key;
        }

        /// <summary>
        /// With an amount of 1 the key is kept; an amount of 0, 2 or -1 turns "coin" into
        /// "coin_plural". A null or empty key passes through unchanged.
        /// </summary>
        public static string GetLocaleKey(string key, int amount)
        {
            if (string.IsNullOrEmpty(key) || amount == 1)
            {
                return key;
            }
            return key + PLURAL_SUFFIX;
        }
    }
}
