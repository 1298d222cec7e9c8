/*
 * Runs the level-end bonus popup. Awake wires the tap button to the map, and Start spawns a
 * skinned icon and the ad mediator. ShowDoubleReward lifts the icon, coins and text and fades in a
 * double-reward button. Watching that ad to the end moves the elements back down and hides the
 * button. It also awards extra coins, computed from a remote-config percentage, and steps the coin
 * text up with repeated timers.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine.UI;
using Valroren.Skins;
using FendaDex;
using UnityEngine;
using Valroren;
using Valroren.Analytics;
using FendaDex.Ads;
using UnityEngine.Events;
using Valroren.Ads;
using Valroren.RemoteConfig;
using System.Globalization;

namespace Match3 {
    public class PostBonusPopup : PopupBase {

        public Button tapButton;
        public Transform iconParent;

        [Header("PostBonus")]
        public readonly string ADS_LOCATION_SCREEN = "PostBonus";
        /// <summary>
        /// Coin-counter steps are spaced by this value divided by the number of extra coins.
        /// </summary>
        public float VelocityCoinCounter = 1f;

        public Transform CoinHolder;
        public GameObject DoubleRewardButton;
        public GameObject MeshText;

        /// <summary>
        /// OnVideoFinished moves the elements back down by the same amount that ShowDoubleReward
        /// lifts them.
        /// </summary>
        public float YAnimationOffset = 1f;
        public float TweenAnimationTime = 3.0f;

        public PostBonusCoinText CoinText;

        private const string ICON_SKINNABLE_ID = "PostBonusPopupIcon";

        private const string ERR_NULL_TAP_BUTTON = "PostBonusPopup: null button component!";
        private const string ERR_NULL_POST_BONUS_ICON = "PostBonusPopup: null post bonus component!";
        private const string ERR_NULL_POST_BONUS_PARENT = "PostBonusPopup: null post bonus parent transform component!";

        private PostBonusIconBase postBonusIcon;

        private Tween coinAndShellTween;

        private IncentivizedAdMediatorWrapper adMediator;

        public void ShowDoubleReward(bool flag)
        {
            DoubleRewardButton.SetActive(flag);

            // When the flag is false, the button is simply hidden and nothing moves.
            if (flag == false)
                return;

            Sequence sequence = DOTween.Sequence();
            Tweener fadeInBringUP = iconParent.transform.DOMove(new Vector3(iconParent.transform.position.x, iconParent.transform.position.y + YAnimationOffset, iconParent.transform.position.z), TweenAnimationTime);
            Tweener fadeInBringUPCoin = CoinHolder.transform.DOMove(new Vector3(CoinHolder.transform.position.x, CoinHolder.transform.position.y + YAnimationOffset, CoinHolder.transform.position.z), TweenAnimationTime);
            Tweener fadeInBringUPTextMesh = MeshText.transform.DOMove(new Vector3(MeshText.transform.position.x, MeshText.transform.position.y + YAnimationOffset, MeshText.transform.position.z), TweenAnimationTime);

            CanvasGroup doubleCanvasGroup = DoubleRewardButton.GetComponent<CanvasGroup>();

            // The fade starts one second in and lasts two, so with the defaults it ends as the
            // three-second moves finish. SetEase on the sequence applies OutQuad across the whole
            // timeline.
            var scaleUP = DOVirtual.Float(0f, 1f, 2f, (alpha) =>
            {
                doubleCanvasGroup.alpha = alpha;


            });

            sequence.Insert(0f, fadeInBringUP);
            sequence.Insert(0f, fadeInBringUPCoin);
            sequence.Insert(0f, fadeInBringUPTextMesh);
            sequence.Insert(1f, scaleUP);
            sequence.SetEase(Ease.OutQuad);


            sequence.OnComplete(() =>
            {
                // The button only becomes clickable after the whole intro sequence has played.
                DoubleRewardButton.GetComponent<Button>().interactable = true;
            });

            sequence.Play();
        }

        public void WatchDoubleRewardVideoAd()
        {
            Match3Controller.instance.SetBGMLoop(false);

            // Interaction stays off until OnVideoFinished turns it back on.
            _popupCanvasGroup.interactable = false;

            adMediator.ShowAd((new AdContextKey(ADS_LOCATION_SCREEN)), OnVideoFinished);
        }

        private void OnVideoFinished(bool finishedAd)
        {
            Match3Controller.instance.SetBGMLoop(true);

            if (finishedAd)
            {

                StageConfig stageConfig = Match3Controller.instance.stageConfig;


                // This undoes the lift from ShowDoubleReward. Assigning a Vector2 converts
                // implicitly, so z becomes 0.
                iconParent.position = new Vector2(iconParent.transform.position.x,
                    iconParent.transform.position.y - YAnimationOffset);

                CoinHolder.position = new Vector2(CoinHolder.transform.position.x,
                    CoinHolder.transform.position.y - YAnimationOffset);

                MeshText.transform.position = new Vector2(MeshText.transform.position.x,
                    MeshText.transform.position.y - YAnimationOffset);

                DoubleRewardButton.SetActive(false);

                // For example, 45 collected coins at a percentage of 0.5 gives 22.5.
                // Mathf.RoundToInt rounds a .5 to the even number, so the extra is 22.
                int increasedBonusCoins = CountIncreasedBonusCoins(Match3Controller.instance.CoinsCounter, stageConfig);

                // With no extra coins, nothing is awarded or reported, and the delay below is
                // never divided by zero.
                if (increasedBonusCoins > 0)
                {
                    PlayerStatus.IncrementSC(increasedBonusCoins, "bonus_double");
                    DoubleCoinAdsWatchedEvent doubleCoinAdsWatched =
                        new DoubleCoinAdsWatchedEvent(PlayerStatus.GetCurrentStageIndex(), stageConfig.GetGameLevelConfigId(), increasedBonusCoins);
                    doubleCoinAdsWatched.Submit();

                    // For example, with VelocityCoinCounter 1 and 45 extra coins, each step waits
                    // about 0.022 seconds.
                    float coinDelay = VelocityCoinCounter / increasedBonusCoins;
                    TPTimer.RunWithDelay(coinDelay, CoinText.AnimationUpdateCoins, increasedBonusCoins - 1);
                }
            }
            else
            {
                Match3ScreenFlowController.instance.ShowWatchVideoPopup();
            }

            _popupCanvasGroup.interactable = true;
        }

        public void LoadMapScene()
        {
            // The back key is released before leaving, because this popup won't close itself on
            // the way to the map.
            TPBackKeyManager.DeRegisterBackKeyEvent();
            Match3ScreenFlowController.instance.LoadMapScene();
        }

        /// <summary>
        /// Finds the skinned prefab by ICON_SKINNABLE_ID, instantiates it under iconParent, and
        /// starts its idle animation looping.
        /// </summary>
        private void SetPopupIcon()
        {
            Valroren.Skins.PrefabSkin prefabSkin = SkinManager.GetPrefabSkin(ICON_SKINNABLE_ID);
            if (prefabSkin == null)
            {
                FenleLix.LogError("PostBonusPopup: prefabSkin is null");
            }

            if (prefabSkin.prefab == null)
            {
                FenleLix.LogError("PostBonusPopup: prefabSkin.prefab is null");
            }

            postBonusIcon = TPApp.InstanceManager.InstantiateAs<PostBonusIconBase>(prefabSkin.prefab, iconParent);
            if (postBonusIcon == null)
            {
                FenleLix.LogError(ERR_NULL_POST_BONUS_ICON);
            }

            postBonusIcon.TransitionToIdle(loop: true);
        }

        /// <summary>
        /// Returns the extra coins as the rounded product of initialBonus and a percentage. With no
        /// remote config, or with neither percentage string set, the result is 0.
        /// </summary>
        private int CountIncreasedBonusCoins(int initialBonus, StageConfig stageConfig)
        {
            float percentage = 0;
            int increasedAmount = 0;

            AdsRemoteConfig remoteConfig = AdsRemoteConfig.GetConfig();
            if (remoteConfig == null)
            {
                return increasedAmount;
            }

            // The hard-level percentage applies only on a hard level when its flag is on and its
            // value is set. Otherwise the general percentage is used.
            if (stageConfig.IsHardLevel()  && StringUtils.ToBool(remoteConfig.EnableHardLevelIncreaseReward) && remoteConfig.HardLevelRewardBonusPercentage != null)
            {
                // The invariant culture reads a string like "0.5" the same way whatever the device
                // locale is.
                percentage = float.Parse(remoteConfig.HardLevelRewardBonusPercentage, CultureInfo.InvariantCulture);
            }
            else if(remoteConfig.RewardBonusPercentage != null)
            {
                percentage = float.Parse(remoteConfig.RewardBonusPercentage, CultureInfo.InvariantCulture);
            }

            increasedAmount = Mathf.RoundToInt(initialBonus * percentage);

            return increasedAmount;
        }

        // Start is called before the first frame update
        void Start()
        {
            base.Start();

            if (tapButton == null)
            {
                FenleLix.LogError(ERR_NULL_TAP_BUTTON);
            }

            if (iconParent == null)
            {
                FenleLix.LogError(ERR_NULL_POST_BONUS_PARENT);
            }

            SetPopupIcon();

            // The mediator exists only after Start, so the double-reward ad can't be requested
            // before then.
            adMediator = IncentivizedAdMediatorWrapper.CreateWithTpApp();
        }

        void Awake()
        {
            base.Awake();
            // RemoveAllListeners clears only listeners added at runtime, so the button ends up
            // with exactly one runtime LoadMapScene listener.
            tapButton.onClick.RemoveAllListeners();
            tapButton.onClick.AddListener(LoadMapScene);
        }

    }
}
