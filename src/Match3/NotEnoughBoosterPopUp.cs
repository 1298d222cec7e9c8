/*
 * Offers a missing booster in exchange for soft currency. One of the two SetUpPopup overloads must
 * run first. It takes the price from the remote booster config, picks a transaction source for the
 * booster, fills in the price, icon and localised description, and stores a callback that reopens
 * the screen the player came from. If the balance covers the price, OnAccept spends the currency
 * and raises OnAcceptEventHandler; otherwise it sends a no-currency analytics event and, once the
 * popup hides, opens the shop with the stored callback. The popup hides in both cases.
 */
namespace Match3
{
    using UnityEngine;
    using UnityEngine.UI;
    using FendaDex;
    using System;
    using I2.Loc;
    using Valroren.RemoteConfig;
    using Valroren.Analytics;
    using Valroren.ScreenFlow;
    using Valroren.CityBuilding.ScreenFlow;

    public class NotEnoughBoosterPopUp : PopupBase
    {
        public Text amountHolder;
        public Image iconHolder;
        public Text priceTag;
        public Text descriptionholder;

        private int boosterPrice;
        private string boosterTransactionSource;

        private const string DESCRIPTION_LOCALE_TEMPLATE = "Not_Enough_{0}_{1}_Description_Localekey";

        /// <summary>
        /// Handed to the shop so it can return to the pre-game screen, the game-over popup or this
        /// popup after the visit.
        /// </summary>
        private System.Action RestorePopupAction;

        private const string PRICE_REMOTE_KEY_TEMPLATE = "{0}_{1}_PRICE";

        /// <summary>
        /// Records which setup ran; it selects both the statistic update and the not-enough flow.
        /// </summary>
        private BoosterType _boosterType;

        public event System.Action OnAcceptEventHandler;
        public event System.Action OnDeclineEventHandler;

        public void SetAmount(int amount)
        {
            amountHolder.text = string.Format("x{0}", amount);
        }

        private string BuildRemoteKey(string boosterType, string boosterName)
        {
            var concat = string.Format(PRICE_REMOTE_KEY_TEMPLATE, boosterType, boosterName);
            return Utils.SnakeToCamelCase(concat);
        }

        private void SetProperties(BoosterType boosterType, string boosterName, Sprite iconSprite)
        {
            var boosterTypeString = boosterType.ToString();
            _boosterType = boosterType;
            // For PREGAME and RAINBOW the key is Not_Enough_PREGAME_RAINBOW_Description_Localekey.
            var descriptionConcat = string.Format(DESCRIPTION_LOCALE_TEMPLATE, boosterTypeString, boosterName);
            Utils.DebugLog("localizing with key", descriptionConcat);
            descriptionholder.text = LocalizationManager.GetTermTranslation(descriptionConcat);

            if (iconSprite != null)
            {
                // Height is recomputed from the current width using the sprite's height-to-width
                // ratio, so a 200x100 sprite in a 120-wide holder gets height 60.
                var spriteSize = iconSprite.rect.size;
                var aspectRatio = spriteSize.y / spriteSize.x;

                var iconTransform = iconHolder.rectTransform;
                var width = iconTransform.sizeDelta.x;
                iconTransform.sizeDelta = new Vector2(width, width * aspectRatio);

                iconHolder.sprite = iconSprite;
            }
        }

        public void SetUpPopup(BoosterInfo.PreGameBoosters booster, Sprite iconSprite, PreGameContext context = PreGameContext.PreGame)
        {
            // A context with no branch here leaves the previous restore action in place.
            if (context == PreGameContext.PreGame)
            {
                RestorePopupAction = () =>
                {
                    MapScreenFlowController.Instance.ShowPreGame();
                };
            }
            else if (context == PreGameContext.Retry)
            {
                RestorePopupAction = () =>
                {
                    Match3ScreenFlowController.instance.ShowGameOverPopup();
                };
            }

            // Reset at each setup; a booster with no case in the switch keeps price zero and an
            // empty source.
            boosterPrice = 0;
            boosterTransactionSource = string.Empty;

            var boosterConfig = ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
            switch (booster)
            {
                case BoosterInfo.PreGameBoosters.MORE_MOVES:
                    boosterPrice = boosterConfig.pregameMoreMovesPrice;
                    boosterTransactionSource = "kBuyPregameMoreMoves";

                    break;
                case BoosterInfo.PreGameBoosters.LINE_AREA:
                    boosterPrice = boosterConfig.pregameLineAreaPrice;
                    boosterTransactionSource = "kBuyPregameLineArea";
                    break;
                case BoosterInfo.PreGameBoosters.RAINBOW:
                    boosterPrice = boosterConfig.pregameRainbowPrice;
                    boosterTransactionSource = "kBuyPregameRainbow";
                    break;
                case BoosterInfo.PreGameBoosters.DOUBLE_LINE:
                    boosterPrice = boosterConfig.preGameBoosterDoubleLinePrice;
                    boosterTransactionSource = "kBuyPregameDoubleLine";
                    break;
                case BoosterInfo.PreGameBoosters.DOUBLE_AREA:
                    boosterPrice = boosterConfig.preGameBoosterDoubleAreaPrice;
                    boosterTransactionSource = "kBuyPregameDoubleArea";
                    break;
                case BoosterInfo.PreGameBoosters.RAINBOW_AREA:
                    boosterPrice = boosterConfig.pregameRainbowAreaPrice;
                    boosterTransactionSource = "kBuyPregameRainbowArea";
                    break;
            }
            priceTag.text = boosterPrice.ToString();
            SetProperties(BoosterType.PREGAME, booster.ToString(), iconSprite);
        }

        public void SetUpPopup(BoosterInfo.InGameBoosters booster, Sprite iconSprite)
        {
            RestorePopupAction = () =>
            {
                // Reopens this popup for the same booster and icon after the shop closes.
                Match3ScreenFlowController.instance.ShowNotEnoughInGameBoosterPopup(booster, iconSprite);
            };

            boosterPrice = 0;
            boosterTransactionSource = string.Empty;

            var boosterConfig = ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
            switch (booster)
            {
                case BoosterInfo.InGameBoosters.POPSICLE:
                    boosterPrice = boosterConfig.ingamePopsiclePrice;
                    boosterTransactionSource = "kBuyIngamePopsicle";
                    break;
                case BoosterInfo.InGameBoosters.POPSICLE_LINE:
                    boosterPrice = boosterConfig.ingamePopsicleLinePrice;
                    boosterTransactionSource = "kBuyIngamePopsicleLine";
                    break;
                case BoosterInfo.InGameBoosters.RAINBOW:
                    boosterPrice = boosterConfig.ingameRainbowPrice;
                    boosterTransactionSource = "kBuyIngameRainbow";
                    break;
            }
            priceTag.text = boosterPrice.ToString();
            SetProperties(BoosterType.INGAME, booster.ToString(), iconSprite);
        }

        public void OnAccept()
        {
            var currentSc = PlayerStatus.GetCurrentSC();
            Utils.DebugLog(currentSc, boosterPrice);

            // An equal balance is enough: a price of 50 with 50 held succeeds and leaves 0.
            if (boosterPrice <= currentSc)
            {
                PlayerStatus.DecrementSC(boosterPrice, boosterTransactionSource);

                // Only in-game purchases are added to the level's soft-currency-spent statistic.
                if (_boosterType == BoosterType.INGAME)
                {
                    Match3Statistics.Instance.GameLevelFinishedEvent.softCurrencySpent += boosterPrice;
                }
                // A listener must be attached before a purchase succeeds, since this event is
                // raised without a null check.
                OnAcceptEventHandler();
            }
            else
            {
                // The shortfall is reported to analytics; a price of 80 with 50 held gives 30.
                var deltaSC = boosterPrice - currentSc;

                var not_enough_params = new System.Collections.Generic.List<FendaDex.AnalyticsParameter>();
                not_enough_params.Add(new FendaDex.AnalyticsParameter("fail_transaction_id", TPAnalytics.GenerateUniqueString()));
                not_enough_params.Add(new FendaDex.AnalyticsParameter("fail_transaction_credit", "playerSC"));
                not_enough_params.Add(new FendaDex.AnalyticsParameter("fail_credit_current", currentSc));
                not_enough_params.Add(new FendaDex.AnalyticsParameter("fail_credit_delta", deltaSC));
                not_enough_params.Add(new FendaDex.AnalyticsParameter("fail_transaction_source", "kProductBoost"));
                TPAnalytics.Instance.SendEvent("tp_no_currency", not_enough_params);

                switch (_boosterType)
                {
                    case BoosterType.INGAME:
                        IngameNotEnoughFlow();
                        break;
                    case BoosterType.PREGAME:
                        PregameNotEnoughFlow();
                        break;
                }
            }

            Hide();
        }

        public void OnDecline()
        {
            OnDeclineEventHandler?.Invoke();
            Hide();
        }

        private void IngameNotEnoughFlow()
        {
            // The shop is opened from the hide callback, so it appears after this popup has
            // closed.
            OnHide += () =>
            {
                ShopScreenFlow.instance.ShowShopPopup(RestorePopupAction);
            };
        }

        private void PregameNotEnoughFlow()
        {
            OnHide += () =>
            {
                ShopScreenFlow.instance.ShowShopPopup(RestorePopupAction);
            };
        }

        private enum BoosterType
        {
            INGAME,
            PREGAME
        }
    }
}
