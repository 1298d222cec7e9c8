/*
 * Shows the one or two items of a reward pack on a flower. For the pack the player won, it flies
 * copies of the item icons to their HUD destinations. SetPrizePackIcon fills up to two slots; when
 * animating, it schedules per-item fly animations and hides the pop-up after a fixed delay. Each
 * fly animation is split across the pop-up's hide events: when hiding begins, the copy is
 * reparented under its HUD target and moved to the pop-up's position. Once the pop-up is hidden,
 * the copy tweens to the target, shrinks and is destroyed. Touch input and the back key are
 * restored only by copies flagged to unlock.
 */
using Valroren.Utils;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Valroren.HUD;
using DG.Tweening;
using I2.Loc;
using Spine.Unity;
using UnityEngine.Events;

namespace Valroren.DailyReward
{
    public class DailyRewardPrize : MonoBehaviour
    {

        #region Inspector
        /// <summary>
        /// Filled by Init from the slot fields. Index 0 is the first pack item and index 1 the
        /// second.
        /// </summary>
        [HideInInspector]
        public List<Image> sprites;

        [HideInInspector]
        public List<GameObject> amountHolders;

        [HideInInspector]
        public List<GameObject> coinAmountHolders;

        public GameObject prize2;

        public Image prize1Sprite;
        public Image prize2Sprite;

        public GameObject prize1SpriteObject;
        public GameObject prize2SpriteObject;

        public GameObject prize1AmountHolder;
        public GameObject prize2AmountHolder;

        public GameObject prize1CoinAmountHolder;
        public GameObject prize2CoinAmountHolder;

        public GameObject plusIcon;

        public GameObject prize1Trail;
        public GameObject prize2Trail;

        #endregion

        /// <summary>
        /// Only the first two pack items get a slot; further items are not shown.
        /// </summary>
        public const int MAX_PACK_ITENS_AMOUNT = 2;
        /// <summary>
        /// Reward types whose enum name contains this text show a bare amount and fly as a single
        /// icon.
        /// </summary>
        public const string COIN_STRING = "COIN";
        public const string AMOUNT_TEMPLATE = "x{0}";
        public const string TOP_BAR_ELEMENT_ID = "TopBar";
        public const float TRANSITION_TO_HUD_ANIMATION_TIME = 2f;
        public const float SCALE_ANIMATION_TIME = 0.5f;

        /// <summary>
        /// Delay before the first fly copy starts, equal to SCALE_ANIMATION_TIME (0.5). Each
        /// further copy of a multi-count item adds MULTIPLE_PACK_ITENS_ANIMATION_INTERVAL.
        /// </summary>
        float INTERVAL_BEFORE_ANIMATION_TO_HUD = SCALE_ANIMATION_TIME;
        float MULTIPLE_PACK_ITENS_ANIMATION_INTERVAL = 0.4f;

        DailyRewardEntry _flowerButton;

        bool _initialized;

        /// <summary>
        /// Expects at least one item, because pack.itens[0] is read whatever the count. popup must
        /// be non-null when animate is true.
        /// </summary>
        public void SetPrizePackIcon(RewardPack pack, DailyRewardsPopup popup = null, bool animate = false)
        {
            // SetPrize indexes the slot lists, so they must be built first.
            Init();

            var animationInfo = new List<RewardAnimationInfo>();
            // animationInfo[i] pairs with pack.itens[i], because the flower fills the list in item
            // order.
            _flowerButton.GetAnimationInfo(pack, ref animationInfo);

            int packItensAmount = pack.itens.Count;
            int i = 0;

            for (; i < packItensAmount && i < MAX_PACK_ITENS_AMOUNT; i++)
            {
                SetPrize(animationInfo[i].sprite, pack.itens[i].amount, pack.itens[i].type, i);
            }

            RewardItem item1 = pack.itens[0];
            RewardItem item2 = null;
            bool hasSecondPackItem = false;
            bool secondPackItemHigherAmount = false;
            // A second item shows the second slot, and comparing the two amounts decides which
            // item's animation unlocks the screen.
            if (packItensAmount >= 2)
            {
                hasSecondPackItem = true;
                prize2.SetActive(true);
                item2 = pack.itens[1];
                if (item2.amount > item1.amount)
                {
                    secondPackItemHigherAmount = true;
                }
            }

            if (animate)
            {
                //only one of the animations should unlock the screen
                bool shouldUnlockOnPrizeComplete = true;

                // Example: amounts 1 and 3 make the second item higher, so item 1 does not unlock.
                // Item 2's last copy starts 0.5 + 0.4 × 2 = 1.3 after the hide and unlocks. With
                // equal amounts, item 1 unlocks.
                if (hasSecondPackItem)
                {
                    if (secondPackItemHigherAmount)
                    {
                        //the second animation will be the last to complete, unlock the screen there
                        shouldUnlockOnPrizeComplete = false;
                    }
                }

                int itemOrder = 0;
                AnimatePackItem(item1, prize1SpriteObject, animationInfo[itemOrder], popup, shouldUnlockOnPrizeComplete, itemOrder, hasSecondPackItem);

                if (hasSecondPackItem)
                {
                    itemOrder = 1;
                    bool unlockOnSecondPrizeAnimationComplete = !shouldUnlockOnPrizeComplete;
                    AnimatePackItem(item2, prize2SpriteObject, animationInfo[itemOrder], popup, unlockOnSecondPrizeAnimationComplete, itemOrder, hasSecondPackItem);
                }

                // The fly animations are hooked to the pop-up's OnBeginHide and OnHide, so this
                // delayed Hide sets them moving.
                TPTimer.RunWithDelay(TRANSITION_TO_HUD_ANIMATION_TIME, () =>
                {
                    popup.Hide(0, true);
                });

            }
        }

        public void SetFlowerButton(DailyRewardEntry flowerButton)
        {
            _flowerButton = flowerButton;
        }

        /// <summary>
        /// index picks slot 0 or 1. A coin type writes the bare amount and hides the plain amount
        /// holder; any other type writes, for example, "x3" for amount 3 and hides the coin holder.
        /// The whole prize display is then activated.
        /// </summary>
        public void SetPrize(Sprite sprite, int amount, RewardType rewardType, int index)
        {
            sprites[index].sprite = sprite;
            if (rewardType.ToString().Contains(COIN_STRING))
            {
                coinAmountHolders[index].GetComponentInChildren<Text>().text = amount.ToString();
                amountHolders[index].SetActive(false);
            }
            else
            {
                amountHolders[index].GetComponentInChildren<Text>().text =
                    string.Format(AMOUNT_TEMPLATE, amount);
                coinAmountHolders[index].SetActive(false);
            }

            gameObject.SetActive(true);
        }

        public void TintPrizes(Color tint)
        {
            prize1Sprite.color = tint;
            // Both slots are tinted even when the pack has one item.
            prize2Sprite.color = tint;
        }

        /// <summary>
        /// Called once per flying icon copy. prizeAnimationInitialPositionReference shifts the
        /// start point along x from the pop-up's position, and 0 means no shift. unlockScreen
        /// decides whether this copy's arrival unlocks touch and turns the back key back on.
        /// </summary>
        public void PlayGoToHudAnimation(GameObject prizeObject ,RewardAnimationInfo animationInfo, DailyRewardsPopup popup, float interval, int prizeAnimationInitialPositionReference = 0,
            bool unlockScreen = false)
        {
            FenleLix.Assert(popup != null, "Popup is null");
            // The back key stays off for the whole flight. Only an unlocking copy turns it on
            // again.
            TPBackKeyManager.EnableHandleBackKey(false);
            TPAudioHandle prizeFloatSoundHandle = null;
            prizeFloatSoundHandle = TPApp.Audio.PlaySound("sfx_interface_dailyrewards_prize_float");

            plusIcon.SetActive(false);

            string destination = animationInfo.animationDestination.ToString();
            RectTransform elementTransform = null;

            // animationDestination is a flags value. The lives, shop and settings buttons sit
            // inside the top bar and are looked up there by name; any other destination is the HUD
            // element whose id is the destination's name.
            if ((animationInfo.animationDestination & (HudDestination.LivesButton | HudDestination.ShopButton | HudDestination.SettingsButton)) != 0)
            {
                var topbar = HUDController.instance.GetInstantiatedElement(TOP_BAR_ELEMENT_ID);
                elementTransform = topbar.GetComponentInChildren<CityBuilding.HUDTopBar>().GetElementTransformByName(destination);
            }
            else
            {
                var prizeDestinatonElement = HUDController.instance.GetInstantiatedElement(destination);
                elementTransform = prizeDestinatonElement.GetComponent<RectTransform>();
            }

            FenleLix.Assert(elementTransform != null, "invalid hud element");

            // A copy flies while the original slot stays in place. The copy starts at the
            // original's world position.
            var prizeToMove = TPApp.InstanceManager.Instantiate(prizeObject);
            prizeToMove.transform.position = prizeObject.transform.position;
            RectTransform prize = prizeToMove.GetComponent<RectTransform>();

            // Turns on the first of the two particle children found, if either exists.
            var particles = prizeToMove.transform.Find("Particles1Sprite");
            if (particles == null)
            {
                particles = prizeToMove.transform.Find("Particles2Sprite");
            }
            if (particles != null)
            {
                particles.gameObject.SetActive(true);
            }

            // Registered per copy. Each handler captures its own prize, so several copies animate
            // independently.
            popup.OnHide += () =>
            {
                TPBackKeyManager.EnableHandleBackKey(false);

                // Target point is the element's anchored position moved right by half its width
                // and down by half its height. For example, a 100×40 element at (10, -20) gives
                // (60, -40).
                var elementPivot = elementTransform.anchoredPosition;
                elementPivot.x += elementTransform.rect.width / 2;
                elementPivot.y -= elementTransform.rect.height / 2;
                Sequence s = DOTween.Sequence();

                var tween = DOTween.To(() => prize.anchoredPosition,
                    x => prize.anchoredPosition = x,
                    elementPivot,
                    TRANSITION_TO_HUD_ANIMATION_TIME)
                    .OnComplete(() =>
                    {
                        // Destroyed when the move ends; the shrink inserted at 1 has already
                        // finished by then.
                        TPApp.InstanceManager.Destroy(prize.gameObject);

                        if (unlockScreen)
                        {
                            if (TPTouchLocker.isLocked)
                            {
                                TPTouchLocker.UnlockScreen();
                            }

                            TPBackKeyManager.EnableHandleBackKey(true);
                        }
                    });
                tween.SetEase(Ease.OutExpo);

                // The move runs from 0 to TRANSITION_TO_HUD_ANIMATION_TIME (2). The shrink to zero
                // is inserted at 1 and lasts SCALE_ANIMATION_TIME (0.5), so it ends at 1.5 while
                // the move is still running.
                s.Insert(0f, tween);

                var tween2 = prize.DOScale(Vector3.zero, SCALE_ANIMATION_TIME).OnComplete(() => 
                {
                    prizeFloatSoundHandle.Stop();
                    TPApp.Audio.PlaySound("sfx_interface_dailyrewards_prize_collect");
                });
                s.Insert(1f, tween2);

                // interval staggers the copies. For example, an item with amount 3 starts its
                // sequences 0.5, 0.9 and 1.3 after the hide.
                TPTimer.RunWithDelay(interval, () => 
                {
                    s.Play();
                });
            };
            popup.OnBeginHide += () =>
            {

                // SetParent keeps the world transform by default, which changes the local scale,
                // so the scale is reset to 1 right after.
                prize.SetParent(elementTransform);
                prizeToMove.transform.localScale = new Vector3(1f, 1f, 1f);
                Sequence s = DOTween.Sequence();
                var index = popup.transform.position;
                // The start point is the pop-up's world position, shifted along x by the
                // reference. For example, -1 moves it one unit left.
                if(prizeAnimationInitialPositionReference != 0)
                {
                    index += new Vector3(prizeAnimationInitialPositionReference,0f,0f);
                }
                var tween = DOTween.To(() => prize.position,
                    x => prize.position = x,
                    index,
                    1f);
                s.Insert(0, tween);

                s.Play();
            };
        }
        /// <summary>
        /// Builds the slot lists only once. After that, the _initialized flag makes repeat calls do
        /// nothing.
        /// </summary>
        void Init()
        {
            if (!_initialized)
            {
                sprites = new List<Image>();
                sprites.Add(prize1Sprite);
                sprites.Add(prize2Sprite);

                amountHolders = new List<GameObject>();
                amountHolders.Add(prize1AmountHolder);
                amountHolders.Add(prize2AmountHolder);

                coinAmountHolders = new List<GameObject>();
                coinAmountHolders.Add(prize1CoinAmountHolder);
                coinAmountHolders.Add(prize2CoinAmountHolder);

                _initialized = true;
            }
        }

        void AnimatePackItem(RewardItem item, GameObject prizeSpriteObject, RewardAnimationInfo animationInfo, 
            DailyRewardsPopup popup, bool unlockOnPrizeCompleted, int itemOrder, bool hasSecondPackItem)
        {
            // With two items, order 0 gives -1 and order 1 gives 1, so the copies fly from left
            // and right of the pop-up. A single item gets 0, which means no shift.
            var referenceIndex = hasSecondPackItem ? itemOrder * 2 - 1 : itemOrder;
            // Coin items fly as one copy after the base delay and always pass unlockScreen as
            // true. Other items fly one copy per unit of amount.
            if (item.type.ToString().Contains(COIN_STRING))
            {
                float animationInterval = INTERVAL_BEFORE_ANIMATION_TO_HUD;
                this.PlayGoToHudAnimation(prizeSpriteObject, animationInfo, popup, animationInterval, referenceIndex, true);
            }
            else
            {
                for (int i = 0; i < item.amount; i++)
                {
                    //last one of each pack is the one it should unlock the screen
                    var isLastAmount = i == item.amount - 1;
                    var shouldUnlockOnCompleted = !isLastAmount ? false : unlockOnPrizeCompleted;
                    var multipleAnimationInterval = INTERVAL_BEFORE_ANIMATION_TO_HUD + MULTIPLE_PACK_ITENS_ANIMATION_INTERVAL * i;
                    this.PlayGoToHudAnimation(prizeSpriteObject, animationInfo, popup, multipleAnimationInterval, referenceIndex, shouldUnlockOnCompleted);
                }
            }
        }
    }
}
