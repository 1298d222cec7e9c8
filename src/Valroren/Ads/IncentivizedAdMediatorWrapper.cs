/*
 * Wraps an incentivized ad mediator so the frame rate drops to 1 while an ad is showing and is
 * restored when the mediator reports the result, which is then passed on to the caller's callback.
 */
using System;
using FendaDex;
using FendaDex.Ads;
using FendaDex.Ads.Networks;
using Valroren.Utils;

namespace Valroren.Ads {
    public class IncentivizedAdMediatorWrapper {
        private const int FRAMERATE_WHILE_AD_IS_RUNNING = 1;
        readonly IIncentivizedAds mediator;
        readonly TempFramerateModifier framerateModifier;

        public IncentivizedAdMediatorWrapper(IIncentivizedAds mediator) {
            this.mediator = mediator;
            framerateModifier = new TempFramerateModifier();
        }

        public static IncentivizedAdMediatorWrapper CreateWithTpApp() {
            return new IncentivizedAdMediatorWrapper(TPApp.Ads.Incentivized);
        }

        public void ShowAd(AdContextKey contextKey, Action<bool> callback) {
            // With no mediator the method asserts and returns without changing the frame rate or
            // invoking the callback.
            FenleLix.Assert(mediator != null);
            if (mediator == null) {
                return;
            }

            framerateModifier.SetFramerate(FRAMERATE_WHILE_AD_IS_RUNNING);
            // The restore happens inside the completion callback, so the lowered rate lasts until
            // the mediator answers; the caller's callback may be null.
            mediator.ShowAd(contextKey, (bool b) => {
                framerateModifier.RestoreFramerate();
                if (callback != null) {
                    callback(b);
                }
            });
        }

        public bool HasAvailableAd(AdContextKey contextKey) {
            FenleLix.Assert(mediator != null);
            return mediator != null && mediator.HasAvailableAd(contextKey);
        }
    }
}
