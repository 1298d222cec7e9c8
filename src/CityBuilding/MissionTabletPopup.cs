/*
 * Shows the mission tablet popup with its missions, friends and what's-new tabs. On Start it
 * builds one MissionItem per active mission, may add a native ad, and fills the day and chapter
 * header. When a row reports its mission finished, UpdateTabletMissions adds any new missions and
 * either completes or plays the unlocked dialog. Lock holds a screen touch lock and blocks both
 * hide paths, which keeps the popup open during row animations. Tab switches fade CanvasGroups
 * with DOTween, and running tweens are kept in a list so OnDisable can kill them.
 */
using System.Collections.Generic;
using System.Linq;
using Valroren.HUD;
using Match3;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using I2.Loc;
using UnityEngine.Serialization;
using FendaDex.Ads;

namespace CityBuilding
{
    public class MissionTabletPopup : PopupBase
    {
        /// <summary>
        /// Duration in seconds of both the arrow slide and the tab fades.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("TransitionTabsTime")]
        private float transitionTabsTime = 0.5f;

        public GameObject ArrowSelected;

        public TabletButton MissionButton;
        public TabletButton FriendsButton;
        public TabletButton WhatsNewButton;

        public GameObject FriendsTab;
        public GameObject MissionTab;
        public GameObject WhatsNewTab;

        [SerializeField]
        private MissionItem missionItemPrefab;

        [SerializeField]
        private FendaDex.Ads.Networks.TPNativeAd tabletNativeAdPrefab;

        [SerializeField]
        private Transform missionListContent;

        [SerializeField]
        private MissionProgressHUD dayProgress;

        [SerializeField]
        private LocalizationParamsManager dayParamsManager;

        [FormerlySerializedAs("ChapterParamsManager")]
        [SerializeField]
        private LocalizationParamsManager chapterParamsManager;

        [FormerlySerializedAs("DescriptionDayLocalization")]
        [SerializeField]
        private Localize descriptionDayLocalization;

        private int dayNumber = 1;
        private int chapterNumber = 1;

        /// <summary>
        /// Set by Lock; while it is true, Hide and HidePopUp do nothing.
        /// </summary>
        private bool isLocked = false;
        /// <summary>
        /// Created in Start. A tween stays listed until its OnComplete, or OnStart for a fade-in,
        /// removes it, and OnDisable kills whatever remains.
        /// </summary>
        private List<Tween> tweens;

        /// <summary>
        /// Tap guard that MissionItem rows read and write; it is true while a row's step is being
        /// processed.
        /// </summary>
        private bool clickedOnTryMission;
        public bool ClickedOnTryMission
        {
            get 
            {
                return clickedOnTryMission;
            }
            set
            {
                clickedOnTryMission = value;
            }
        }

        // Public Methods
        public void SetArrowSelectedPosition(RectTransform button)
        {
            // Touch stays locked while the arrow slides to the chosen button's height. OnKill also
            // unlocks, so a tween killed by OnDisable does not leave the screen locked.
            TPTouchLocker.LockScreen();

            Tween buttonSelectedTween = ArrowSelected.transform.DOMove(new Vector3(ArrowSelected.transform.position.x, button.position.y), transitionTabsTime).SetEase(Ease.OutQuad);

            MissionButton.ChangeButtonSelectedColor();
            FriendsButton.ChangeButtonSelectedColor();
            WhatsNewButton.ChangeButtonSelectedColor();

            buttonSelectedTween.OnKill(() =>
            {
                TPTouchLocker.UnlockScreen();
            });
            buttonSelectedTween.OnComplete(() =>
            {
                // The chosen button gets the selected label color, and its toggle stops accepting
                // input, so tapping the current tab again does nothing.
                button.GetComponentInChildren<Text>().color = new Color32(195, 53, 43, 255);
                button.GetComponent<Toggle>().interactable = false;

                TPTouchLocker.UnlockScreen();
                tweens.Remove(buttonSelectedTween);
            });
            tweens.Add(buttonSelectedTween);
            buttonSelectedTween.Play();
        }

        /// <summary>
        /// Fades a tab through its CanvasGroup alpha, acting only from a settled state. A fully
        /// visible tab asked to hide fades out and is deactivated on completion, and a fully hidden
        /// tab asked to show is activated and fades in. A tab in mid-fade is left alone, and so is
        /// a visible tab asked to be visible.
        /// </summary>
        private void SetVisibility(GameObject tab, bool visible)
        {
            CanvasGroup imageTab = tab.GetComponent<CanvasGroup>();
            if(Mathf.Approximately(imageTab.alpha, 1.0f) && visible == false)
            {
                Tween transition = DOTween.To((float newAlpha)=>
                {
                    // The setter checks that the CanvasGroup still exists, since the tween can
                    // outlive the tab.
                    if(imageTab)
                    {
                        imageTab.alpha = newAlpha;
                    }
                }, 1.0f, 0f, transitionTabsTime);
                transition.OnComplete(() =>
                {
                    tab.SetActive(false);
                    tweens.Remove(transition);
                });
                tweens.Add(transition);
                transition.Play();
            }
            else if(Mathf.Approximately(imageTab.alpha, 0.0f))
            {
                if(visible == true)
                {
                    Tween transition = DOTween.To((float newAlpha)=>
                    {
                        if(imageTab)
                        {
                            imageTab.alpha = newAlpha;
                        }
                    }, 0f, 1.0f, transitionTabsTime);
                    // Activation happens when the fade-in starts, so the tab is active while its
                    // alpha rises.
                    transition.OnStart(() =>
                    {
                        tab.SetActive(true);
                        tweens.Remove(transition);
                    });
                    tweens.Add(transition);
                    transition.Play();
                }
            }
        }

        /// <summary>
        /// Requests a fade-out for all three tabs and then a fade-in for the chosen one; the
        /// fade-in starts only if that tab's alpha is 0.
        /// </summary>
        public void SetNewTabEnabled(GameObject EnabledTab)
        {
            SetVisibility(FriendsTab, false);
            SetVisibility(MissionTab, false);
            SetVisibility(WhatsNewTab, false);
            SetVisibility(EnabledTab, true);
        }

        /// <summary>
        /// Each call locks or unlocks the screen through TPTouchLocker and sets isLocked. Calls are
        /// not counted here, so a single Lock(false) clears the flag however many times Lock() ran.
        /// </summary>
        public void Lock(bool shouldLock = true)
        {
            isLocked = shouldLock;
            if(shouldLock)
            {
                TPTouchLocker.LockScreen();
            }
            else
            {
                TPTouchLocker.UnlockScreen();
            }
        }

        /// <summary>
        /// Both hide entry points are ignored while locked. Callers unlock first, as
        /// CompletedStepFeedback and UpdateTabletMissions do.
        /// </summary>
        public override void HidePopUp()
        {
            if (!IsLocked())
            {
                base.HidePopUp();
            }
        }

        public override void Hide(float delay = 0, bool deregisterBackKey = true)
        {
            if (!IsLocked())
            {
                base.Hide(delay, deregisterBackKey);
            }
        }

        private bool IsLocked()
        {
            return isLocked;
        }

        private void LoadNewMissions(MissionStatus[] newMissionsStatus)
        {
            for (int i = 0; i < newMissionsStatus.Length; ++i)
            {
                AddMissionItem(newMissionsStatus[i]);
            }
        }

        /// <summary>
        /// Does nothing when MissionManager has no active missions; otherwise it adds one row per
        /// mission, in list order.
        /// </summary>
        private void LoadMissionItems()
        {
            List<MissionStatus> missions = MissionManager.Instance.ActiveMissions;
            if (missions == null || missions.Count == 0)
            {
                return;
            }

            LoadNewMissions(missions.ToArray());
        }

        /// <summary>
        /// Each row gets this popup for the shared lock and tap flag, and reports back through
        /// OnFinishMission.
        /// </summary>
        private void AddMissionItem(MissionStatus missionStatus)
        {
            MissionItem missionItem = TPApp.InstanceManager.InstantiateAs<MissionItem>(missionItemPrefab.gameObject, missionListContent);
            missionItem.Setup(missionStatus, this);
            missionItem.OnFinishMission += UpdateTabletMissions;
        }

        private void SetupDayProgress()
        {
            // The displayed day is one more than the stored day, so stored day 0 shows 1. The same
            // number builds the title term, for example chapter_2_day_1_title.
            dayNumber = PlayerStatus.GetCurrentDay() + 1;
            dayParamsManager.SetParameterValue(dayParamsManager._Params[0].Name, dayNumber.ToString());
            // A duration of 0 makes the day bar jump to its value as the popup opens.
            dayProgress.UpdateProgress(MissionManager.Instance.GetDayProgress(), null, 0f);

            chapterNumber = PlayerStatus.GetCurrentChapter();
            chapterParamsManager.SetParameterValue(chapterParamsManager._Params[0].Name, chapterNumber.ToString());
            descriptionDayLocalization.Term = "chapter_" + chapterNumber + "_day_" + dayNumber + "_title";

            HUDElement tabletHUD = HUDController.instance.GetInstantiatedElement("MissionTablet");
            HUDTabletButton hudTabletBt = tabletHUD.GetComponent<HUDTabletButton>();
            // Opening the tablet clears the warning icon on the HUD tablet button.
            hudTabletBt.UpdateWarningIcon(false);
        }

        private void UpdateDayProgress()
        {
            float dayProgressValue = MissionManager.Instance.GetDayProgress();
            dayProgress.UpdateProgress(dayProgressValue);
        }

        /// <summary>
        /// Runs when a row finishes its mission. MissionManager marks the mission complete and may
        /// return new missions, which become rows. The popup is then unlocked. If a dialog is
        /// unlocked by this mission or queued, an empty one is completed at once, possibly adding
        /// more missions; otherwise the popup hides and the dialog plays. With no dialog and the
        /// story finished, the end-game popup opens once the popup has hidden.
        /// </summary>
        private void UpdateTabletMissions(MissionStatus status)
        {
            int currentMissionId = status.id;
            MissionStatus[] newMissionsStatus = MissionManager.Instance.MissionComplete(status);

            if (newMissionsStatus != null && newMissionsStatus.Length > 0)
            {
                LoadNewMissions(newMissionsStatus); 
            }            

           // Unlocking must precede any HidePopUp below, since a locked popup ignores hide
           // requests.
           Lock(false);
           ClickedOnTryMission = false;
            // Looked up by the finished mission's id, which was read before MissionComplete ran.
            NarrativeConfig narrativeUnlocked = MissionManager.Instance.GetNarrativeUnlockById(currentMissionId);
            if (MissionManager.Instance.HasNarrativeToPlay() || narrativeUnlocked != null)
            {
                if (narrativeUnlocked != null && MissionManager.Instance.IsEmptyNarrative(narrativeUnlocked))
                {
                    newMissionsStatus = MissionManager.Instance.NarrativeComplete(narrativeUnlocked);

                    if (newMissionsStatus != null && newMissionsStatus.Length > 0)
                    {
                        LoadNewMissions(newMissionsStatus);
                    }
                }
                else
                {
                    Narrative.DialogManager.instance.WillPlay = true;
                    HidePopUp();

                    // narrativeUnlocked can be null here when only HasNarrativeToPlay returned
                    // true.
                    MissionManager.Instance.PlayInitialNarrative(narrativeUnlocked);
                }
            }
            else if(MissionManager.GetPlayerFinishedStory())
            {
                OnHide += () =>
                {
                    Valroren.CityBuilding.Map.ScreenFlowController.ShowEndGamePopup();
                };
                HidePopUp();
            }
        }

        /// <summary>
        /// Collects the MissionItem rows under this popup; GetComponentsInChildren leaves inactive
        /// ones out by default.
        /// </summary>
        private List<MissionItem> GetActiveMissionItems()
        {
            MissionItem[] allMissions = GetComponentsInChildren<MissionItem>();
            List<MissionItem> activeMissions = allMissions.ToList<MissionItem>();
            return activeMissions;
        }

        /// <summary>
        /// Adds a native ad only when one is available and there are at most three rows. If a row's
        /// mission is already fully complete, the ad waits until that row raises OnFinishMission,
        /// and only the first such row is used. Otherwise the ad is shown at once.
        /// </summary>
        private void SetupNativeAd()
        {
            AdContextKey adContext = new AdContextKey("defaultnative");
            bool hasNativeAd = TPApp.Ads.Native.HasAvailableAd(adContext);
            
            if (!hasNativeAd)
            {
                return;
            }

            List<MissionItem> activeMissions =  GetActiveMissionItems();

            if (activeMissions.Count > 3)
            {
                return;
            }

            foreach (MissionItem mission in activeMissions)
            {
                MissionStatus status = mission.Status;
                if (status.completedSteps != status.totalSteps)
                {
                    continue;
                }
                mission.OnFinishMission += (missionStatus) =>
                {
                    CreateNativeAd(adContext);
                };
                return;
            }
            CreateNativeAd(adContext);
        }

        private void CreateNativeAd(AdContextKey contextKey)
        {
            // A null result means no ad was shown, and nothing further happens.
            FendaDex.Ads.Networks.TPNativeAd nativeAd = TPApp.Ads.Native.ShowAd(contextKey, tabletNativeAdPrefab, missionListContent);
            if (nativeAd == null)
            {
                return;
            }
            TabletItem item = nativeAd.GetComponentInChildren<TabletItem>();
            if (item == null)
            {
                FenleLix.LogError("MissionTabletPopup: Could not find Native Ad!");
                return;
            }

            item.PlayAnimation();
        }

        /// <summary>
        /// Clears the tap flag before the rows are built. Rows are created before the ad check
        /// because that check counts them.
        /// </summary>
        private void Init()
        {
            clickedOnTryMission = false;
            LoadMissionItems();
            SetupNativeAd();
            SetupDayProgress();
        }

        private void Start()
        {
            base.Start();

            Init();

            tweens = new List<Tween>();

            // Keeps the day bar in step with each completed mission; OnDestroy removes the
            // handler.
            MissionManager.Instance.OnCompleteMission += UpdateDayProgress;

            OnBackKey += () =>
            {
                if (IsLocked())
                {
                    // While locked, the back key registers a new handler instead of closing; that
                    // handler raises OnBackKey again and then hides without deregistering the back
                    // key.
                    TPBackKeyManager.RegisterBackKeyEvent(() =>
                    {
                        if (OnBackKey != null)
                        {
                            OnBackKey();
                        }
                        Hide(0, false);
                    });
                }
            };
        }

        private void OnDestroy()
        {
            if (MissionManager.Instance.OnCompleteMission != null)
            {
                MissionManager.Instance.OnCompleteMission -= UpdateDayProgress;
            }
        }

        /// <summary>
        /// Kills every listed tween; the arrow tween's OnKill releases its touch lock.
        /// </summary>
        private void OnDisable()
        {
            foreach (Tween tween in tweens)
            {
                tween.Kill();
            }
        }
    }
}
