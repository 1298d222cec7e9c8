/*
 * Defines the bundle_offered analytics event: callers set the product, bundle, discount and
 * offered item counts on the public fields, then Submit turns them into parameters before the base
 * submission.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class BundleOfferedEvent : TPAnalyticsEvent {
        public string productId;
        public string bundleId;
        public float discountOffered;
        public int softCurrencyOffered;
        public int moreMovesOffered;
        public int bombsAndStripedFruitOffered;
        public int pregameRainbowsOffered;
        public int popsiclesOffered;
        public int stripedPopsiclesOffered;
        public int ingameRainbowsOffered;
        public int DoubleLineOffered;
        public int DoubleAreaOffered;
        public int RainbowAreaOffered;
        
        /// <summary>
        /// No parameters are added here; everything is deferred to Submit.
        /// </summary>
        public BundleOfferedEvent() : base(10) {
        }

        protected override string EventName {
            get { return "bundle_offered"; }
        }

        /// <summary>
        /// Not an override, so it hides the base Submit; it runs only on a BundleOfferedEvent
        /// reference, otherwise the event would go out without these parameters.
        /// </summary>
        public void Submit() {
            AddParameter("product_id", productId);
            AddParameter("bundle_id", bundleId);
            AddParameter("discount_offered", discountOffered);
            AddParameter("soft_currency_offered", softCurrencyOffered);
            AddParameter("more_moves_offered", moreMovesOffered);
            AddParameter("bombs_and_striped_fruits_offered", bombsAndStripedFruitOffered);
            AddParameter("pregame_rainbows_offered", pregameRainbowsOffered);
            AddParameter("popsicles_offered", popsiclesOffered);
            AddParameter("striped_popsciles_offered", stripedPopsiclesOffered);
            AddParameter("in_rainbows_offered", ingameRainbowsOffered);

            base.Submit();
        }
    }
}
