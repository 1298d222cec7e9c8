/*
 * Tracks the customization tutorials in player preferences: a shown flag per context, a map
 * tutorial step, and a count of missions completed before the map tutorial. The map tutorial
 * becomes eligible when remote config enables it and the counter reaches its threshold.
 * TryShowMapCustomizationTutorial then opens the tutorial popup on the configured building and
 * records step PRE. EnableShowCustomizationPopup moves the step to AFTER, which CanShowTutorial
 * requires for MAP, and an accepted customization later records FINISHED and the shown flag.
 */
using static Valroren.CityBuilding.Map;
using Valroren.Analytics;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using FendaDex;
using FendaDex.Persistence;
using UnityEngine;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class CustomizationTutorialFlow
    {
        public static readonly string MAP_TUTORIAL_STEP = "map_tutorial_step";
        public static readonly string MAP_TUTORIAL_COUNTER = "_PreCustomizationTutorialCompletedMissionsCounter";

        /// <summary>
        /// Pref keys holding the per-context shown flags.
        /// </summary>
        public static string NARRATIVE_TUTORIAL = "narrative_tutorial_shown";
        public static string MAP_TUTORIAL = "map_tutorial_shown";

        /// <summary>
        /// Set by ShowMapTutorial; true only after the map tutorial popup has been set up.
        /// </summary>
        public bool IsShowingTutorial = false;

        private CameraMapController cameraMapController;

        private string MAP_TUTORIAL_POPUP = "customizationMapTutorialPopup";

        private string NARRATIVE_TUTORIAL_STARTED = "customization_onboarding_started";
        private string MAP_TUTORIAL_STARTED = "customization_maphighlight";
        private string TUTORIAL_FINISHED = "customization_onboarding_finished";

        public CustomizationTutorialFlow(CameraMapController cameraMapController)
        {
            this.cameraMapController = cameraMapController;
        }

        public void TryShowMapCustomizationTutorial()
        {
            if (CanShowMapTutorialByMissionTrigger())
            {
                ShowMapTutorial();
            }
        }

        /// <summary>
        /// Example: a stored 2 becomes 3. A missing key is first stored as 0, so the first call
        /// stores 1.
        /// </summary>
        public void IncrementPreTutorialCompletedMissions()
        {
            int currentPreTutorialCompletedMissions = GetMapTutorialCounter();
            currentPreTutorialCompletedMissions++;
            TPPlayerPrefs.Instance.Set<int>(MAP_TUTORIAL_COUNTER, currentPreTutorialCompletedMissions);
        }

        /// <summary>
        /// Only NARRATIVE logs the finished event, and only MAP records step FINISHED.
        /// </summary>
        public void SetTutorialAsShown(CustomizationFlowContext context)
        {
            string tutorialKey = string.Empty;
            if (context == CustomizationFlowContext.NARRATIVE)
            {
                tutorialKey = NARRATIVE_TUTORIAL;
                LogCustomizationTutorialAnalytics(TUTORIAL_FINISHED);

            }
            else if (context == CustomizationFlowContext.MAP)
            {
                tutorialKey = MAP_TUTORIAL;
                TPPlayerPrefs.Instance.Set<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.FINISHED);
            }
            TPPlayerPrefs.Instance.Set<bool>(tutorialKey, true);
        }

        public void LogCustomizationTutorialStartingAnalytics(CustomizationFlowContext context)
        {
            string analyticsKey = string.Empty;
            if (context == CustomizationFlowContext.NARRATIVE)
            {
                analyticsKey = NARRATIVE_TUTORIAL_STARTED;
            }
            else if (context == CustomizationFlowContext.MAP)
            {
                analyticsKey = MAP_TUTORIAL_STARTED;
            }

            LogCustomizationTutorialAnalytics(analyticsKey);
        }

        public void LogCustomizationTutorialAnalytics(string key)
        {
            // The same event type reports both the tutorial starts and the narrative finish.
            TutorialStepFinishedEvent startEvent = new TutorialStepFinishedEvent(key);
            startEvent.Submit();
        }

        /// <summary>
        /// Subscribed to the flow's OnEnterCustomization, so opening customization closes the map
        /// tutorial popup if it is shown.
        /// </summary>
        public void HideTutorialPopup()
        {
            TPScreenBase mapTutorial = ScreenManager.instance.GetShownPopup(MAP_TUTORIAL_POPUP);
            if (mapTutorial != null)
            {
                mapTutorial.Hide();
            }
        }

        /// <summary>
        /// NARRATIVE needs only the shown flag to be unset. MAP also needs the mission trigger and
        /// step AFTER. Any other context never gets a tutorial.
        /// </summary>
        public bool CanShowTutorial(CustomizationFlowContext context)
        {
            if (context == CustomizationFlowContext.NARRATIVE)
            {
                return !WasTutorialShown(context);
            }
            else if (context == CustomizationFlowContext.MAP)
            {
                bool wasShown = WasTutorialShown(context);
                return !wasShown && CanShowMapTutorialByMissionTrigger() && CanShowPopupStep();
            }
            return false;
        }

        public void EnableShowCustomizationPopup()
        {
            TPPlayerPrefs.Instance.Set<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.AFTER);
        }

        /// <summary>
        /// True only when the stored step is exactly PRE.
        /// </summary>
        public bool WasPreMapTutorialShown()
        {
            if (!TPPlayerPrefs.HasKey(MAP_TUTORIAL_STEP))
            {
                return false;
            }

            MapTutorialSteps mapTutorialStepPref = TPPlayerPrefs.Instance.Get<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT);
            if (mapTutorialStepPref == MapTutorialSteps.PRE)
            {
                return true;
            }
            return false;
        }

        public void SetMapTutorialStepDefault()
        {
            // Steps at or below PRE, by the enum's numeric order, are reset to DEFAULT; later
            // steps such as AFTER are kept.
            if (TPPlayerPrefs.Instance.Get<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT) <= MapTutorialSteps.PRE)
            {
                TPPlayerPrefs.Set<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT);
            }
        }

        private bool CanShowPopupStep()
        {
            // A missing key means the map tutorial never started, so the popup step has not been
            // reached.
            if (!TPPlayerPrefs.HasKey(MAP_TUTORIAL_STEP))
            {
                return false;
            }

            MapTutorialSteps mapTutorialStepPref = TPPlayerPrefs.Instance.Get<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT);
            return mapTutorialStepPref == MapTutorialSteps.AFTER;
        }

        /// <summary>
        /// Example: with the remote flag string "true" and a threshold of 3, a counter of 2 returns
        /// false and 3 returns true. A missing config, or a flag that fails to parse or is false,
        /// blocks the tutorial.
        /// </summary>
        private bool CanShowMapTutorialByMissionTrigger()
        {
            CustomizationRemoteConfig customizationRemoteConfig = GenericRemoteConfig<CustomizationRemoteConfig>.GetConfig();
            if (customizationRemoteConfig == null)
            {
                return false;
            }

            bool canShowMapTutorial;
            if (!bool.TryParse(customizationRemoteConfig.IsMapTutorialActive, out canShowMapTutorial) || !canShowMapTutorial)
            {
                return false;
            }

            int currentPopupAcceptedCountToTriggerTutorial = customizationRemoteConfig.ThresholdToShowMapTutorial;
            int count = GetMapTutorialCounter();
            if (count >= currentPopupAcceptedCountToTriggerTutorial)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A flag counts only when the key exists and holds true.
        /// </summary>
        private bool WasTutorialShown(CustomizationFlowContext context)
        {
            string tutorialKey = string.Empty;
            if (context == CustomizationFlowContext.NARRATIVE)
            {
                tutorialKey = NARRATIVE_TUTORIAL;
            }
            else if (context == CustomizationFlowContext.MAP)
            {
                tutorialKey = MAP_TUTORIAL;
            }

            return TPPlayerPrefs.Instance.HasKey(tutorialKey) && TPPlayerPrefs.Instance.Get<bool>(tutorialKey, false);
        }

        /// <summary>
        /// Stops with IsShowingTutorial false if the tutorial was already shown, the config is
        /// missing or the target building is unknown. The popup is created, and step PRE written,
        /// only when it is not already shown.
        /// </summary>
        private void ShowMapTutorial()
        {
            CustomizationFlowContext context = CustomizationFlowContext.MAP;
            if (WasTutorialShown(context))
            {
                IsShowingTutorial = false;
                return;
            }

            CustomizationRemoteConfig customizationRemoteConfig = GenericRemoteConfig<CustomizationRemoteConfig>.GetConfig();
            if (customizationRemoteConfig == null)
            {
                FenleLix.LogError("CustomizationFlow: CustomizationRemoteConfig is null");
                IsShowingTutorial = false;
                return;
            }

            MapElementConfig buildingMapElement = ElementsModel.GetMapElementConfig(customizationRemoteConfig.TutorialBuildingTarget);

            if (buildingMapElement == null)
            {
                FenleLix.LogError(string.Format("CustomizationFlow: Target Building is invalid, name:{0}", customizationRemoteConfig.TutorialBuildingTarget));
                IsShowingTutorial = false;
                return;
            }

            cameraMapController.MoveCameraToElementPosition(buildingMapElement.ObjId);

            TPScreenBase mapTutorial = ScreenManager.instance.GetShownPopup(MAP_TUTORIAL_POPUP);
            if (mapTutorial == null)
            {
                mapTutorial = ScreenManager.instance.ShowPopup<PopupBase>(MAP_TUTORIAL_POPUP, null);
                TPPlayerPrefs.Set<MapTutorialSteps>(MAP_TUTORIAL_STEP, MapTutorialSteps.PRE);
            }

            // The handler is added whether the popup was just created or already shown, so drag is
            // disabled when it shows.
            mapTutorial.OnShow += () =>
            {
                cameraMapController.SetDragEnabled(false);
            };

            IsShowingTutorial = true;

            LogCustomizationTutorialStartingAnalytics(context);
        }

        /// <summary>
        /// Writes 0 when the key is missing, so later reads find a stored value.
        /// </summary>
        private int GetMapTutorialCounter()
        {
            int currentPreTutorialCompletedMissions = 0;
            if (!TPPlayerPrefs.HasKey(MAP_TUTORIAL_COUNTER))
            {
                TPPlayerPrefs.Instance.Set<int>(MAP_TUTORIAL_COUNTER, currentPreTutorialCompletedMissions);
            }
            currentPreTutorialCompletedMissions = TPPlayerPrefs.Instance.Get<int>(MAP_TUTORIAL_COUNTER, 0);
            return currentPreTutorialCompletedMissions;
        }
    }
}
