/*
 * Runs the popup offered when the player runs out of moves, which sells extra moves for soft
 * currency. On Start it adds one goal row per collect goal, plus a treasure row when there is a
 * treasure goal. It then picks a progression entry from the end-game booster usage count and
 * prices it from remote config. When the special offer rules pass, it discounts the price and
 * switches the buy buttons and price labels. Accepting tries the purchase: without enough currency
 * it sends the player to the shop and reopens this popup afterwards, and otherwise it deducts the
 * price and sets accepted, which is what lets OnAccept hide the popup.
 */
using Match3.Analytics;
using Valroren;
using Valroren.Analytics;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using FendaDex;
using FendaDex.Ads;
using FendaDex.Persistence;
using UnityEngine;
using UnityEngine.UI;


namespace Match3 {

    public class OutOfMovesPopUp : PopupBase {

        /// <summary>
        /// Holds one entry per usage step of the end-game booster. Usage counts past the end reuse
        /// the last entry, so the list needs at least one entry.
        /// </summary>
        [Header("Out Of Moves")]
        public List<OutOfMovesProgression> outOfMovesProgression;

        // Goal Holder
        public Transform goalsHolderUI;

        public GameObject goalsPrefabUI;

        //Extra Moves Holder
        public Text extraMovesTextUI;

        // Price Holder
        public Text basePriceText;
        public Text bestPriceText;

        // Bonus holder
        public GameObject moreIconUI;

        public GameObject discountMark;
        public GameObject specialOfferHolder;
        public Color basePriceGreyColor;

        public Button defaultBuyButton;

        //Control Variables
        public event Action OnAcceptEventHandler;

        public event Action OnDeclineEventHandler;

        /// <summary>
        /// Set only by a successful purchase in BuyBooster. OnAccept hides the popup only while
        /// this is true.
        /// </summary>
        [HideInInspector] public bool accepted;

        /// <summary>
        /// _bestPrice is the amount actually charged. It equals _basePrice unless a special offer
        /// applies.
        /// </summary>
        private int _basePrice;
        private int _bestPrice;
        private bool _isSpecialOffer;
        /// <summary>
        /// The discount as reported to analytics: the config multiplier times 100.
        /// </summary>
        private float _discountOffered;

        private const string BUY_MORE_MOVES_KEY = "kBuyIngameMoreMoves";

        /// <summary>
        /// The accept handler runs even when the purchase fell through to the shop, so listeners
        /// can read accepted to tell the two cases apart.
        /// </summary>
        public void OnAccept() {
            BuyBooster();

            if (OnAcceptEventHandler != null) {
                OnAcceptEventHandler();
            }

            if (accepted) {
                Hide();
            }
        }

        public void BuyBooster() {

            // Compares the balance against _bestPrice, which InsertBonusProgression sets during
            // Start.
            int currentSoftCurrency = PlayerStatus.GetCurrentSC();
            bool hasEnoughSC = _bestPrice <= currentSoftCurrency;

            if (!hasEnoughSC) {

                // Not enough currency: hides the concierge and opens the shop with a callback that
                // shows this popup again when the shop closes. It then sends a no-currency event
                // with the balance and the price, and returns with accepted left unchanged.
                Match3ScreenFlowController.instance.HideConcierge();
                ShopScreenFlow.instance.ShowShopPopup( 
                    doOnHide:() => Match3ScreenFlowController.instance.ShowOutOfMovesPopup()
                );

                var analyticsParameters = new List<AnalyticsParameter>();
                analyticsParameters.Add(new AnalyticsParameter("fail_transaction_id", TPAnalytics.GenerateUniqueString()));
                analyticsParameters.Add(new AnalyticsParameter("fail_transaction_credit", "playerSC"));
                analyticsParameters.Add(new AnalyticsParameter("fail_credit_current", currentSoftCurrency));
                analyticsParameters.Add(new AnalyticsParameter("fail_credit_delta", _bestPrice));
                analyticsParameters.Add(new AnalyticsParameter("fail_transaction_source", BUY_MORE_MOVES_KEY));

                TPAnalytics.Instance.SendEvent("tp_no_currency", analyticsParameters);
                return;
            }

            accepted = true;

            // Adds the spend to the level-finished statistics, then lowers the balance by the same
            // amount. For example, 900 coins with a price of 630 leaves 270.
            Valroren.Analytics.Match3Statistics.Instance.GameLevelFinishedEvent.softCurrencySpent
                += _bestPrice;
            PlayerStatus.SetCurrentSC(currentSoftCurrency - _bestPrice, BUY_MORE_MOVES_KEY);

            //Submit if special Offer
            if (_isSpecialOffer) {
                var config = Match3Controller.instance.stageConfig;
                var specialOfferEvent = new BoosterWithDiscountBoughtEvent(BUY_MORE_MOVES_KEY, _discountOffered
                    , PlayerStatus.GetCurrentStageIndex(), _bestPrice, config.GetGameLevelConfigId(), config.IsHardLevel());
                specialOfferEvent.Submit();
            }

        }

        public void OnDecline() {
            if (OnDeclineEventHandler != null) {
                OnDeclineEventHandler();
            }

            Hide();
        }

        private void InsertBonusProgression() {
            // The number of end-game boosters used picks the entry, and the clamped index also
            // picks the price. For example, a count of 7 with 4 entries clamps to index 3.
            int progressionIndex = BoosterController.Instance.EndGameBoostersUsageCounter;

            if (progressionIndex >= outOfMovesProgression.Count) {
                progressionIndex = outOfMovesProgression.Count - 1;
            }

            OutOfMovesProgression currentArray = outOfMovesProgression[progressionIndex];

            //Prices
            InitPrices(progressionIndex, out _basePrice, out _bestPrice);

            //Extra Moves
            extraMovesTextUI.text = "+" + currentArray.moreMovesAmount;
            basePriceText.text = _basePrice.ToString();
            // With a special offer, shows the discount mark, offer panel and best price, greys the
            // base price and disables the default buy button's Button. Otherwise it disables the
            // Button on that button's parent instead, so only one of the two stays clickable.
            if (_isSpecialOffer) {
                discountMark.SetActive(true);
                specialOfferHolder.SetActive(true);
                bestPriceText.transform.parent.gameObject.SetActive(true);
                bestPriceText.gameObject.SetActive(true);
                bestPriceText.text = _bestPrice.ToString();
                basePriceText.color = basePriceGreyColor;
                defaultBuyButton.enabled = false;
            } else {
                Button parentButton = defaultBuyButton.transform.parent.GetComponent<Button>();

                if (parentButton == null) {
                    FenleLix.LogError("OutOfMovesPopup: should have a button component as parent to default button!");
                }
                parentButton.enabled = false;
            }


            // Bonus
            moreIconUI.SetActive(currentArray.bonus.Count > 0);
            foreach (OutOfMovesBonusUI obj in currentArray.bonus) {
                obj.gameObject.SetActive(true);
            }
        }

        private int GetBoosterPrice(int progressionIndex) {

            // Indexes 5 and above, and negative ones, all fall to endGameBooster5Price. Values
            // outside 0 to 6 are also logged.
            if (progressionIndex < 0 || progressionIndex > 6) {
                FenleLix.LogError(string.Format("BoosterController: Invalid progression Index! {0}",
                    progressionIndex));
            }

            BoosterRemoteConfig config = ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
            switch (progressionIndex) {
                case 0:
                    return config.endGameBooster0Price;
                case 1:
                    return config.endGameBooster1Price;
                case 2:
                    return config.endGameBooster2Price;
                case 3:
                    return config.endGameBooster3Price;
                case 4:
                    return config.endGameBooster4Price;
                case 5:
                    return config.endGameBooster5Price;
                default:
                    return config.endGameBooster5Price;
            }
        }

        private void InsertGoalsUI() {
            PieceConfig pieceConfig = LogicalBoard.Instance.piecesConfig;
            Dictionary<int, CollectGoalState> piecesState = GoalsManager.instance.GetPieceCollectGoalsDictionary();
            // Adds one holder per entry in the piece collect goals dictionary. Its icon is looked
            // up by the goal's piece id in the board's piece config.
            foreach (KeyValuePair<int, CollectGoalState> piece in piecesState) {
                GoalHolderLayout layoutComponent = TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(goalsPrefabUI);
                layoutComponent.transform.SetParent(goalsHolderUI.transform);
                layoutComponent.UpdateLayout(piece.Value, pieceConfig.knownPieces[piece.Value.id].hudIcon);
                // Resets the scale after parenting because SetParent keeps the world transform,
                // which changes the local scale under the new parent.
                layoutComponent.transform.localScale = Vector3.one;
            }

            CollectGoalState treasureStatus = GoalsManager.instance.GetTreasureCollectGoalStatus();
            // The treasure holder is added only when the level has a treasure goal.
            if (treasureStatus.goal > 0) {
                GoalHolderLayout layoutComponent = TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(goalsPrefabUI);
                layoutComponent.transform.SetParent(goalsHolderUI.transform);
                layoutComponent.UpdateLayout(treasureStatus, GoalsUIController.instance.treasureCollectSprite);

                layoutComponent.transform.localScale = Vector3.one;
            }




        }

        private bool IsSpecialOffer() {

            // An offer needs the LegacyEconomy preference set to Enabled. A missing value reads as
            // Unselected and gives no offer.
            if (TPPlayerPrefs.Instance.Get<int>("LegacyEconomy"
                    , (int)LegacyEconomyHelper.EconomyState.Unselected)
                != (int)LegacyEconomyHelper.EconomyState.Enabled) {
                return false;
            }

            int numberOfTriesOnCurrentLevel = PlayerStatus.GetNumberOfTimesOnActualLevel();
            int minimumNumberOfTriesForEnable = (int)
                GenericRemoteConfig<MoreMovesSpecialOfferRemoteConfig>.GetConfig().numberOfTries;

            // The +1 makes the offer need more tries than configured. For example, numberOfTries 2
            // requires a count of at least 3.
            return numberOfTriesOnCurrentLevel >= minimumNumberOfTriesForEnable + 1;
        }

        private void InitPrices(int progressionIndex, out int basePrice, out int bestPrice) {
            basePrice = GetBoosterPrice(progressionIndex);
            _isSpecialOffer = IsSpecialOffer();

            if (_isSpecialOffer) {

                // The config value multiplies the base price. With 0.7 and a base of 95, the
                // charge is floor(66.5) = 66 and the logged discount is 70.
                float discount = (float)GenericRemoteConfig<MoreMovesSpecialOfferRemoteConfig>.GetConfig().discountPercentage;
                _discountOffered = discount * 100;
                bestPrice = (int)Mathf.Floor(basePrice * discount);

                //Logging once
                if (!Match3ScreenFlowController.instance.loggedSpecialOffer) {
                    var config = Match3Controller.instance.stageConfig;
                    var offerEvent = new BoosterWithDiscountOfferedEvent(BUY_MORE_MOVES_KEY, _discountOffered
                        , PlayerStatus.GetCurrentStageIndex(), bestPrice, config.GetGameLevelConfigId(), config.IsHardLevel());
                    offerEvent.Submit();
                    Match3ScreenFlowController.instance.loggedSpecialOffer = true;
                }

            } else {
                bestPrice = basePrice;
            }

        }

        /// <summary>
        /// Goals are inserted first, then the progression entry, prices and buttons. Each runs once
        /// per popup instance.
        /// </summary>
        private void Start() {
            base.Start();

            InsertGoalsUI();
            InsertBonusProgression();
        }
    }
}
