/*
 * Drives one mission row in the mission tablet. Setup reads a MissionStatus and fills the step
 * text, shell cost and progress slider. Start then either announces a new mission or animates the
 * progress gained since the row was last built. TryMission spends the current step's shell cost by
 * launching one flying shell per shell and deducting them one at a time; when the last shell
 * lands, or at once for a free step, CompletedStepFeedback hides the popup and, after the step's
 * dialog, advances completedSteps and increaseSteps and saves. The popup's ClickedOnTryMission
 * flag and Lock keep taps out while this runs, and CheckMissionDone either restores the action
 * button or plays the done check mark and raises OnFinishMission before destroying the row.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using FendaDex;
using Valroren.CityBuilding;
using Valroren.HUD;

namespace CityBuilding
{
    public class MissionItem : TabletItem
    {
        private const string TOPBAR_ELEMENT_ID = "TopBar";

        /// <summary>
        /// Owning popup, set in Setup. Its ClickedOnTryMission flag and lock state are the same
        /// object for every row the popup builds, so one row's tap blocks the others.
        /// </summary>
        private MissionTabletPopup _missionTabletPopup;

        public Localize oneStepLocalize;
        public Text actionTxt;		
        public Text shellCostTxt;
        public Image iconImg;
        public RectTransform shellEndTransform;

        public GameObject NStepDescriptionContent;
        public Localize NStepLocalize;

        public GameObject doActionBt;
        public GameObject DownloadButton;
        public GameObject doneCheckMark;

        public AnimatedPathShell animatedShellPrefab;
        public ShellsConsumedFeedback shellConsumedFX;

        /// <summary>
        /// Raised from CheckMissionDone once every step is complete and the row's hide animation
        /// has ended, just before the row destroys itself.
        /// </summary>
        public System.Action<MissionStatus> OnFinishMission;

        private MissionStatus _missionStatus;
        private List<NarrativeConfig> _narrativesCompleted;
        /// <summary>
        /// Seconds between successive flying shells; a cost of 3 launches shells at 0, 0.15 and 0.3
        /// seconds.
        /// </summary>
        public float showDelay = 0.15f;
        /// <summary>
        /// Delay passed to the popup's Hide after a step completes; the free-step path also hides
        /// the action button at half of it (0.1 s by default).
        /// </summary>
        public float closePopupDelay = 0.2f;

        private HUDTopBar _hudTopBar;
        private Slider _missionProgression;
        private CityBuildingHUDController _cbHUDController;

        //Animation
        private int _animatedShellCount;

        /// <summary>
        /// Index of the step this row offers. Setup copies completedSteps into it for multi-step
        /// missions and forces 0 for one-step missions.
        /// </summary>
        private int _currentStep;
        /// <summary>
        /// Set by Setup when totalSteps was still -1. Start clears it and then registers the status
        /// and plays the entrance animation instead of the progress animation.
        /// </summary>
        private bool _isNewMission;

        private const string MISSION_POPUP_ACTION_TEXT_LOCALE_KEY = "mission_popup_action_text";

        /// <summary>
        /// Handles the action button. The popup-wide ClickedOnTryMission flag turns repeated taps
        /// into no-ops until a later path clears it. With enough shells it locks the top bar and
        /// the popup and animates the payment; otherwise it queues the not-enough-shells popup to
        /// open once this popup has hidden.
        /// </summary>
        public void TryMission()
        { 
            _cbHUDController = FindObjectOfType(typeof(CityBuildingHUDController)) as CityBuildingHUDController;

            if (_cbHUDController == null)
            {
                FenleLix.LogError("MissionItem: could not find CityBuildingHUDController");
            }

            if (_missionTabletPopup.ClickedOnTryMission)
                return;

            _missionTabletPopup.ClickedOnTryMission = true;
            
            // Balance after paying for the current step. For example, 5 shells and a cost of 3
            // give 2, so the step proceeds; a cost of 6 gives -1 and takes the shortage branch.
            int remainingShell = HUDShellsManager.instance.CurrentShells - _missionStatus.missionConfig.GetStepCost(_currentStep);
            if (remainingShell >= 0)
            {
                HUDElement tabletHUD = HUDController.instance.GetInstantiatedElement(TOPBAR_ELEMENT_ID);
                tabletHUD.canvasGroup.interactable = false;
                _missionTabletPopup.Lock();

                // _animatedShellCount doubles as the count of shells still in flight. Each shell's
                // OnFinishedShow decrements it, and the shell that brings it to 0 triggers the
                // completion feedback.
                _animatedShellCount = _missionStatus.missionConfig.GetStepCost(_currentStep);
                if (_animatedShellCount > 0)
                {
                    shellConsumedFX.consumedValue = _animatedShellCount;
                    for(int i = 0; i < _animatedShellCount; i++)
                    {
                        // Each timer deducts a single shell as its shell launches, so the HUD
                        // counter falls in step with the animation rather than all at once.
                        TPTimer.RunWithDelay(i * showDelay, () => 
                        {
                            HUDShellsManager.instance.IncreaseShells(-1);
                            AnimatedPathShell animatedShell = InstantiateShell();
                            animatedShell.Show();
                        });
                    }
                }
                else
                {
                    // A free step skips both the flying shells and the consumed-shells effect and
                    // goes straight to completion.
                    ShellsConsumedFeedback(false);
                }
            }
            else
            {
                // The shortage popup is chained to this popup's hide so the two never overlap.
                // When it closes, the pre-game screen opens only if GetPlayerFinishedMatch3
                // returns false.
                _missionTabletPopup.OnHide += () => 
                {
                    NotEnoughShellsPopUp notEnoughShellsPopup = Valroren.CityBuilding.ScreenFlow.MapScreenFlowController.Instance.ShowNotEnoughShellsPopup();
                    notEnoughShellsPopup.OnHide += () => 
                    {
                        if (!PlayerStatus.GetPlayerFinishedMatch3())
                        {
                            Valroren.CityBuilding.ScreenFlow.MapScreenFlowController.Instance.ShowPreGame();
                        }
                    };
                };

                // The flag is cleared before hiding so the tablet responds normally when it is
                // opened again.
                _missionTabletPopup.ClickedOnTryMission = false;
                _missionTabletPopup.Hide();
            }
        }

        public void TryDownloadChapter()
        {
            Valroren.CityBuilding.ScreenFlow.MapScreenFlowController.Instance.FakeHomeScreenFlow.StartFakeHome();
        }

        /// <summary>
        /// Creates one flying shell on the popup canvas layer, travelling from the top bar's shell
        /// icon to this row's cost icon. It plays the start sound when it shows; when it lands, it
        /// counts down _animatedShellCount and destroys itself.
        /// </summary>
        private AnimatedPathShell InstantiateShell()
        {
            AnimatedPathShell animatedShell = TPApp.InstanceManager.InstantiateAs<AnimatedPathShell>(animatedShellPrefab, null);
            var canvas = Valroren.ScreenFlow.ScreenManager.instance.GetCanvas(Valroren.ScreenFlow.CanvasLayer.POPUP);
            animatedShell.transform.SetParent(canvas.transform);
            // SetParent keeps world scale by default, so local scale is reset to one to size the
            // shell relative to the canvas.
            animatedShell.transform.localScale = Vector3.one;

            _cbHUDController = CityBuildingHUDController.instance;

            if (_cbHUDController == null)
            {
                FenleLix.LogError("MissionItem: could not find CityBuildingHUDController");
            }

            // _hudTopBar is assigned in Start, so shells can only be built once Start has run.
            animatedShell.animationStart = _hudTopBar.shellTransformReference.position;
            animatedShell.animationEnd = shellEndTransform.position;
            animatedShell.transform.position = animatedShell.animationStart;

            animatedShell.BuildAnimations();

            animatedShell.OnStartShow += () => 
            {
                TPApp.Audio.PlaySound("sfx_task_start_new");
            };

            animatedShell.OnFinishedShow += () => 
            {
                _animatedShellCount--;
                // Only the shell that brings the count to zero fires the completion feedback, so
                // it runs once per paid step.
                if(_animatedShellCount <= 0)
                {
                    ShellsConsumedFeedback();
                }

                TPApp.InstanceManager.Destroy(animatedShell.gameObject);
            };

            return animatedShell;
        }

        /// <summary>
        /// Moves from paying to completing a step. With doFX the consumed-shells effect is shown,
        /// and CompletedStepFeedback runs when that effect starts hiding. Without it, the button is
        /// hidden after half of closePopupDelay and completion runs at once.
        /// </summary>
        private void ShellsConsumedFeedback(bool doFX = true)
        {
            if (doFX)
            {
                doActionBt.SetActive(false);
                shellConsumedFX.OnStartHide += CompletedStepFeedback;
                shellConsumedFX.gameObject.SetActive(true);
            }
            else
            {
                TPTimer.RunWithDelay(closePopupDelay / 2.0f, () =>
                {
                    doActionBt.SetActive(false);
                });

                CompletedStepFeedback();
            }
        }

        /// <summary>
        /// Unlocks the popup and hides it after closePopupDelay. Once the popup has hidden, the
        /// step's dialog plays, and only then are completedSteps and increaseSteps incremented,
        /// MissionManager notified, the shell balance saved and map changes committed. The unlock
        /// must come first, because Hide does nothing while the popup is locked.
        /// </summary>
        private void CompletedStepFeedback()
        {
            TPApp.Audio.PlaySound("sfx_task_done");
            _missionTabletPopup.Lock(false);

            _missionTabletPopup.OnHide += () =>
            {
                _missionTabletPopup.ClickedOnTryMission = false;
                // Read inside the hide callback before completedSteps is incremented, so it is the
                // dialog of the step just paid for.
                GameObject fungusAction = _missionStatus.missionConfig.steps[_missionStatus.completedSteps].fungusAction;

                CompleteNarrativeFeedback(fungusAction, () =>
                {
                    // increaseSteps records progress that has not been animated yet. The next
                    // Setup builds the slider from completedSteps minus increaseSteps, and Start
                    // animates it up to completedSteps.
                    _missionStatus.increaseSteps++;
                    _missionStatus.completedSteps++;

                    MissionManager.Instance.StepComplete(_missionStatus);

                    HUDShellsManager.instance.SavePlayerShells("kMissionCompleted");
                    Valroren.CityBuilding.Map.ElementsModel.CommitChanges();
                });
            };

            // Tells the dialog manager whether a dialog follows the hide; it is true only when the
            // current step has a dialog object.
            Narrative.DialogManager.instance.WillPlay = _missionStatus.missionConfig.steps[_missionStatus.completedSteps].fungusAction != null;
            _missionTabletPopup.Hide(closePopupDelay);
        }

        /// <summary>
        /// Plays the step's dialog and passes the callback on. With no dialog it logs an error and
        /// runs the callback directly, so step progress is still recorded.
        /// </summary>
        private void CompleteNarrativeFeedback(GameObject fungusAction, System.Action onCompleteAction = null)
        {
            if (fungusAction != null)
            { 
                Narrative.DialogManager.LoadDialogAndPlay(fungusAction, onCompleteAction);
            }
            else
            {
                Debug.LogError("MissionItem: cant play narrative action, fungusAction is null!");
                if (onCompleteAction != null)
                {
                    onCompleteAction();
                }
            }
        }

        /// <summary>
        /// Read-only view of the same field that Status also exposes; only Status can replace it.
        /// </summary>
        public MissionStatus MissionStatus
        {
            get
            {
                return _missionStatus;
            }
        }

        public MissionStatus Status {
            get
            {
                return _missionStatus;
            }

            set
            {
                _missionStatus = value;
            }
        }

        /// <summary>
        /// Binds the row to a mission and fills its UI before Start runs. A totalSteps of -1 marks
        /// a mission never shown before; it is then sized from its config and flagged as new.
        /// Multi-step missions show a slider and the current step's text and cost, while one-step
        /// missions show the single description. A cost of 0 blanks the cost text and hides the
        /// cost icon.
        /// </summary>
        public void Setup(MissionStatus missionStatus, MissionTabletPopup missionTabletPopup)
        {
            _missionStatus = missionStatus;

            int chapterNumber = PlayerStatus.GetCurrentChapter();
            int dayNumber = PlayerStatus.GetCurrentDay();

            if(_missionStatus.missionConfig == null)  
            {
                FenleLix.LogError(string.Format("MissionItem: missionConfig is null! chapter: {0} day: {1}", chapterNumber, dayNumber));
            }

            _missionTabletPopup = missionTabletPopup;

            if(_missionTabletPopup == null)
            {
                FenleLix.LogError("MissionItem: does not contain MissionTabletPopup!");
            }

            // When a new chapter is pending but not yet downloaded, the download button replaces
            // the action button.
            if (IsNewChapterAvailable() && !IsNextChapterDownloaded())
            {
                doActionBt.gameObject.SetActive(false);
                DownloadButton.gameObject.SetActive(true);
            }

            if (_missionStatus.totalSteps == -1)
            {
                _isNewMission = true;
                _missionStatus.totalSteps = _missionStatus.missionConfig.steps.Count;
            }

            if (_missionStatus.totalSteps > 0)
            {
                _currentStep = _missionStatus.completedSteps;
                actionTxt.text = LocalizationManager.GetTermTranslation(MISSION_POPUP_ACTION_TEXT_LOCALE_KEY);
                iconImg.sprite = _missionStatus.missionConfig.icon;

                if (_missionStatus.totalSteps > 1)
                {
                    oneStepLocalize.gameObject.SetActive(false);
                    NStepDescriptionContent.SetActive(true);
                    _missionProgression = NStepDescriptionContent.GetComponentInChildren<Slider>();
                    _missionProgression.minValue = 0;
                    _missionProgression.maxValue = _missionStatus.totalSteps;

                    // When steps remain, the slider starts before any unanimated progress. For
                    // example, 2 completed steps with increaseSteps 1 start the slider at 1, and
                    // Start animates it to 2.
                    if (_currentStep < _missionStatus.totalSteps)
                    {
                        NStepLocalize.SetTerm(_missionStatus.missionConfig.steps[_currentStep].description);
                       
                        if (_missionStatus.missionConfig.GetStepCost(_currentStep) > 0)
                        {
                            shellCostTxt.text = _missionStatus.missionConfig.GetStepCost(_currentStep).ToString();
                        }
                        else
                        {
                            shellCostTxt.text = string.Empty;
                            shellEndTransform.gameObject.SetActive(false);
                        }

                        _missionProgression.value = missionStatus.completedSteps - missionStatus.increaseSteps;
                    }
                    else
                    {
                        // With every step done, the last step's text is shown and the bar starts
                        // one short. For example, a 3-step mission starts at 2, and Start animates
                        // it to 3.
                        NStepLocalize.SetTerm(_missionStatus.missionConfig.steps[_currentStep - 1].description);
                        shellCostTxt.text = string.Empty;
                        _missionProgression.value = missionStatus.completedSteps - 1;
                    }
                }
                else
                {
                    // One-step missions always show step 0, whether or not it is complete.
                    _currentStep = 0;
                    NStepDescriptionContent.SetActive(false);
                    oneStepLocalize.SetTerm(_missionStatus.missionConfig.steps[_currentStep].description);
                    
                    if (_currentStep < _missionStatus.totalSteps &&
                     _missionStatus.missionConfig.GetStepCost(_currentStep) > 0)
                    {
                        shellCostTxt.text = _missionStatus.missionConfig.GetStepCost(_currentStep).ToString();
                    }
                    else
                    {
                        shellCostTxt.text = string.Empty;
                        shellEndTransform.gameObject.SetActive(false);
                    }
                }
            }
        }

        private bool IsNextChapterDownloaded()
        {
            return MissionManager.Instance.IsNextChapterDownloaded();
        }

        /// <summary>
        /// True only when the current step's dialog starts a new day, the current day is the
        /// chapter's last, and the next chapter is on the DLC list.
        /// </summary>
        private bool IsNewChapterAvailable()
        {
            return MissionManager.Instance.IsNewDay(_missionStatus.missionConfig.steps[_currentStep].fungusAction) && 
                   MissionManager.Instance.IsLastDayOfChapter() && 
                   Valroren.CityBuilding.ScreenFlow.MapScreenFlowController.Instance.FakeHomeScreenFlow.StoryDlcManager.IsNextChapterOnDLCList();
        }

        /// <summary>
        /// Runs as the callback of the progress bar animation. If steps remain, after 0.2 s the
        /// action button returns, the popup is unlocked and its tap flag is cleared. If all steps
        /// are done, the check mark animates, then the row hides, raises OnFinishMission and
        /// destroys itself.
        /// </summary>
        private void CheckMissionDone()
        {
            if(_missionStatus.completedSteps != _missionStatus.totalSteps)
            {
                TPTimer.RunWithDelay(0.2f, () =>
                {
                    doActionBt.SetActive(true);
                    _missionTabletPopup.Lock(false);
                    _missionTabletPopup.ClickedOnTryMission = false;
                });
            }
            else
            {
                doneCheckMark.SetActive(true);
                var doneAnimation = doneCheckMark.GetComponent<SimpleInOutAnimation>();
                doneAnimation.BuildAnimations();
                doneAnimation.Show(doneAnimation.awakeDelay);
                doneAnimation.OnFinishedShow += () => 
                {
                    TPApp.Audio.PlaySound("sfx_task_done");
					// The finish event waits for the row's own hide animation, so the popup reacts
					// only after this row has hidden.
					InOutAnimation.OnFinishedHide += () => 
					{
						if(OnFinishMission != null)
						{
							OnFinishMission(Status);
						}

						gameObject.SetActive(false);
						TPApp.InstanceManager.Destroy(this.gameObject);
					};
					InOutAnimation.Hide();
                };
            }
        }

        // Private Methods
        private void Awake()
        {
            // Starts at step 0 until Setup sets the real index.
            _currentStep = 0;
        }

        /// <summary>
        /// Runs after Setup, so _isNewMission and _missionStatus are already set. It caches the top
        /// bar that InstantiateShell needs, then either registers and animates a new mission or
        /// animates existing progress.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            HUDElement tabletHUD = HUDController.instance.GetInstantiatedElement(TOPBAR_ELEMENT_ID);
            _hudTopBar = tabletHUD.GetComponent<HUDTopBar>();

            if(_hudTopBar == null)
            {
                FenleLix.LogError("MissionItem: hudTopBar is null");
            }

            if (_isNewMission)
            {
                _isNewMission = false;
                MissionManager.Instance.UpdateTargetMissionStatus(_missionStatus);
                PlayAnimation();
            }
            else
            {
                CancelAlphaAnimation();
                SetupMissionStepsAnimation();
            }
        }

        /// <summary>
        /// Chooses how to show existing progress. A finished one-step mission, which has no slider,
        /// goes straight to CheckMissionDone. With pending increaseSteps, or with a finished
        /// multi-step mission, the popup is locked, the bar animates to completedSteps with
        /// CheckMissionDone as its callback, and increaseSteps is reset to 0 and sent to
        /// MissionManager. In any other case nothing animates and the button stays usable.
        /// </summary>
        private void SetupMissionStepsAnimation()
        {
            int completedSteps = _missionStatus.completedSteps;
            if (_missionStatus.totalSteps == 1 && completedSteps == _missionStatus.totalSteps)
            {
                LockTablet();
                Lock();
                CheckMissionDone();
                return;
            }

            if (_missionStatus.increaseSteps > 0)
            {
                LockTablet();
                Lock();

                UpdateProgressionBar(completedSteps);
                _missionStatus.increaseSteps = 0;
                MissionManager.Instance.UpdateTargetMissionStatus(_missionStatus);
            }
            else if(_missionStatus.increaseSteps == 0 && completedSteps == _missionStatus.totalSteps)
            {
                LockTablet();
                Lock();
                _missionStatus.increaseSteps = 1;

                UpdateProgressionBar(completedSteps);
                _missionStatus.increaseSteps = 0;
                MissionManager.Instance.UpdateTargetMissionStatus(_missionStatus);
            }
        }

        /// <summary>
        /// Locks the popup and sets the tap flag, so TryMission ignores taps until CheckMissionDone
        /// clears both.
        /// </summary>
        private void LockTablet()
        {
            _missionTabletPopup.Lock();
            _missionTabletPopup.ClickedOnTryMission = true;
        }

        private void UpdateProgressionBar(int completedSteps)
        {
            // A duration of -1 makes MissionProgressHUD use its own animationTime.
            _missionProgression.GetComponent<MissionProgressHUD>().UpdateProgress(completedSteps, CheckMissionDone, -1);
        }

        private void Lock()
        {
            doActionBt.SetActive(false);
        }
    }
}
