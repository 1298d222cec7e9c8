/*
 * Plain data for a bundle popup: price and amount texts, locale keys for title and description,
 * and reward amounts keyed by string.
 */
using System.Collections.Generic;

namespace ModularBundle
{
    public class ModularBundlePopupLayoutConfig
    {
        public string OriginalPrice;
        public string DiscountPrice;
        public string DiscountAmount;
        public string SoftCurrencyAmount;
        public string TitleLocaleKey;
        public string OfferDescriptionKey;
        public Dictionary<string, int> RewardList;
    }
}
