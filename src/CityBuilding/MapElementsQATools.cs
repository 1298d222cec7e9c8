/*
 * QA tool that drives the city map to take screenshots. One run applies every customizable option
 * of every map element. The other replays the story from the start, capturing each map change made
 * by narratives and mission steps until a target chapter, day and mission are reached. Both runs
 * hide the UI first and write PNGs under a per-language folder set in Start. Both end by reloading
 * MapScene.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Valroren.CityBuilding;
using Valroren.ScreenFlow;

using Match3;
using I2.Loc;
using FendaDex;
using Fungus;

namespace CityBuilding
{
    public class MapElementsQATools : MonoBehaviour
    {
        /// <summary>
        /// Orthographic size used for the mission run, so the camera covers a wide part of the map
        /// from the origin.
        /// </summary>
        private readonly float MAX_ZOOM = 20f;

        public MissionQATool MissionQaTool;

        /// <summary>
        /// The current chapter, day and mission are kept in fields because the command-level
        /// capture builds its file name from them while the replay loop advances.
        /// </summary>
        private int currentChapter;
        private int currentDay;
        private string currentMission;
        /// <summary>
        /// Set in Start to "Screenshots/&lt;current language&gt;/", so each language gets its own
        /// folder. Start must have run before any capture.
        /// </summary>
        private string directoryName;

        MapElementsModel mapElementsModel;

        private CameraMapController cameraMapController;
        private Camera camera;
        /// <summary>
        /// Filled by PrepareScreenForCapture with every canvas it switched off. Nothing in this
        /// class switches them back on, and both capture runs finish by loading MapScene.
        /// </summary>
        private Canvas[] disabledCanvases;

        [SerializeField]
        private Text restartAppText;

        /// <summary>
        /// Sets the rebuild flag and shows the restart label, which Start hides when the scene
        /// opens.
        /// </summary>
        public void TriggerSaveRebuild()
        {
            MapPersistenceRebuilder.SetRebuildTrigger();
            restartAppText.gameObject.SetActive(true);
        }

        public void TakeAllStatesScreenshots()
        {
            StartCoroutine(IterateOverCustomizableStatesTakingScreenshots());
        }

        /// <summary>
        /// For each element that has a customizable state with a non-empty StateId, the camera
        /// moves to the element and the element is reset to its InitialState. After the move, one
        /// screenshot is taken per option, named "objId - stateId - optionId". For example, object
        /// A1, state S and option O2 give "A1 - S - O2.png".
        /// </summary>
        private IEnumerator IterateOverCustomizableStatesTakingScreenshots()
        {
            PrepareScreenForCapture();

            // The pool is built here rather than taken from the map model, so this loop covers
            // only the configs that pool holds.
            MapElementsPool pool = MapElementsPool.CreateFromAssetDatabase();
            List<MapElementConfig> mapElements = pool.GetAllMapElementConfigs();

            // For every map element
            foreach (MapElementConfig mapElement in mapElements)
            {
                // Ignore not customizabl elements
                if (mapElement.CustomizableState == null || string.IsNullOrEmpty(mapElement.CustomizableState.StateId))
                    continue;

                // First, lets focus on the element
                string objId = mapElement.ObjId;
                // The same duration drives the camera move and the wait below, so the first
                // capture only happens once the camera has arrived.
                float movementDuration = 1.0f;
                Map.CameraMapController.MoveCameraToElementPosition(objId, movementDuration);

                // Then prepare that element changing its state to initial
                ChangeElementsParameters initialStateParameters = new ChangeElementsParameters(mapElement.ObjId, mapElement.InitialState, string.Empty);
                // Resetting to the initial state with an empty option means each option is applied
                // from the same starting look.
                mapElementsModel.ChangeMapElementState(initialStateParameters);

                yield return new WaitForSeconds(movementDuration);

                // For each of that element options
                foreach (CustomizableOption option in mapElement.CustomizableState.Options)
                {
                    string stateId = mapElement.CustomizableState.StateId;
                    string optionId = option.OptionId;
                    string screenshotName = string.Format("{0} - {1} - {2}", objId, stateId, optionId);

                    // Update the map element and take the screenshot
                    yield return UpdateMapElementsAndCaptureScreenshot(objId, stateId, optionId, screenshotName);
                }
            }

            ReloadScene();
        }

        public void TakeAllMissionsScreenshots()
        {
            // The target is the last chapter, the last day of that chapter, and a mission id equal
            // to that day's mission count minus one. For example, 3 chapters, 5 days in the last
            // one and 4 missions on its last day give (2, 4, 3).
            StoryConfig storyConfig = MissionManager.Instance.StoryConfig;

            int selectedChapter = storyConfig.chapters.Count - 1;
            int selectedDay = storyConfig.chapters[selectedChapter].days.Count - 1;
            int selectedMission = storyConfig.chapters[selectedChapter].days[selectedDay].missions.Count - 1;

            StartCoroutine(IterateOverMissionsTakingScreenshots(selectedChapter, selectedDay, selectedMission));
        }

        private IEnumerator IterateOverMissionsTakingScreenshots(int selectedChapter, int selectedDay, int selectedMission)
        {
            // The map controller is disabled so it cannot move the camera while the fixed view at
            // the origin with MAX_ZOOM is used.
            cameraMapController.enabled = false;
            camera.transform.position = new Vector3(0, 0);
            camera.orthographicSize = MAX_ZOOM;

            PrepareScreenForCapture();
            // The story is reset and replay starts at chapter 0, day 0. Analytics logging stays
            // off until the replay ends.
            MissionQaTool.ResetStory();

            currentChapter = 0;
            currentDay = 0;
            bool reachedTargetMission = false;

            MissionManager.logAnalytics = false;
            MissionManager.Instance.LoadMissionsAndNarratives(currentDay, currentChapter);
            // The loop runs while progress is before the target day, or on the target day until a
            // mission with the target id is active. For target (2, 4, 3): at (1, 7) it continues,
            // and at (2, 4) it runs until mission id 3 shows up as active.
            while (currentChapter < selectedChapter || (currentChapter == selectedChapter && currentDay < selectedDay) || (currentChapter == selectedChapter && currentDay == selectedDay && !reachedTargetMission))
            {
                // Pending narratives are handled before missions. Each one is marked complete and
                // then its flowchart's map changes are captured under the narrative's name.
                if (MissionManager.Instance.HasNarrativeToPlay())
                {
                    NarrativeConfig narrative = MissionManager.Instance.GetNarrativeUnlockById(-1);
                    if (narrative != null)
                    {
                        MissionManager.Instance.NarrativeComplete(narrative);
                        currentMission = narrative.name;
                        yield return StartCoroutine(RunChangeObjectsCommand(narrative.fungusAction));
                    }
                    else
                    {
                        FenleLix.LogError("MissionQATool: Should have a narrative, but doesn't!");
                    }
                }
                else
                {
                    MissionManager.Instance.LoadInitialActiveMissions();
                    // Iteration runs over a snapshot, so changes to ActiveMissions made by
                    // MissionComplete or UpdateNarrativeProgression do not disturb this loop.
                    List<MissionStatus> cachedMissions = new List<MissionStatus>(MissionManager.Instance.ActiveMissions);
                    foreach (MissionStatus missionStatus in cachedMissions)
                    {
                        foreach (MissionStep step in missionStatus.missionConfig.steps)
                        {
                            // Every step of a mission is captured under that step's description
                            // before the whole mission is completed.
                            currentMission = step.description;
                            yield return StartCoroutine(RunChangeObjectsCommand(step.fungusAction));
                        }

                        MissionManager.Instance.MissionComplete(missionStatus);
                        MissionManager.Instance.UpdateNarrativeProgression(missionStatus.id);
                    }
                }

                // Chapter and day are re-read from PlayerStatus after each pass, so the loop
                // advances only as far as completing narratives and missions moved the game.
                currentChapter = PlayerStatus.GetCurrentChapter();
                currentDay = PlayerStatus.GetCurrentDay();
                foreach (MissionStatus status in MissionManager.Instance.ActiveMissions)
                {
                    if (status.id == selectedMission)
                    {
                        reachedTargetMission = true;
                        break;
                    }
                }
            }

            MissionManager.logAnalytics = true;

            // The map element changes made during the replay are committed before the scene is
            // reloaded.
            MapDB.Instance.CommitMapElements();

            ReloadScene();

            yield return null;
        }

        /// <summary>
        /// Takes the first Flowchart under the sequence and walks every Block component on that
        /// flowchart's object, then every command in each block, one at a time. Only ChangeObject
        /// commands produce a capture. The commit flag defaults to false, and the calls in this
        /// class leave it unset.
        /// </summary>
        private IEnumerator RunChangeObjectsCommand(GameObject fungusSequence, bool commit = false)
        {
            if (fungusSequence == null)
            {
                FenleLix.LogError("MissionQATool: fungus object is null");
            }
            else
            {
                Flowchart flowchart = fungusSequence.GetComponentInChildren<Flowchart>();
                // The blocks are copied into a list so the walk is over a fixed set even while
                // commands change the map.
                List<Block> dialogueBlocks = new List<Block>(flowchart.GetComponents<Block>());
                foreach (Block block in dialogueBlocks)
                {
                    foreach (Command cmd in block.CommandList)
                        yield return StartCoroutine(UpdateMapElementsAndCaptureScreenshot(cmd));
                }

                if (commit)
                    MapDB.Instance.CommitMapElements();
            }

            yield return null;
        }

        private IEnumerator UpdateMapElementsAndCaptureScreenshot(Command cmd)
        {
            // Any other command type just yields one frame.
            if (cmd is ChangeObject)
            {
                ChangeObject changeObject = (ChangeObject)cmd;

                MapElementConfig config = mapElementsModel.GetMapElementConfig(changeObject.UniqueId);
                CustomizableMapElementState state = null;
                // An option is only needed when the target state is not a static state and the
                // element has a customizable state. The first option is then used.
                if (!config.IsStaticState(changeObject.StateId) && config.CustomizableState != null)
                {
                    state = config.CustomizableState;
                }

                string optionId = string.Empty;
                if (state != null)
                {
                    optionId = state.Options[0].OptionId;
                }

                // Every ChangeObject within one mission or narrative gets the same name, for
                // example "chapter 1 day 3 mission Intro".
                string screenshotName = string.Format("chapter {0} day {1} mission {2}", currentChapter, currentDay, currentMission);
                yield return UpdateMapElementsAndCaptureScreenshot(changeObject.UniqueId, changeObject.StateId, optionId, screenshotName);
            }

            yield return null;
        }

        private IEnumerator UpdateMapElementsAndCaptureScreenshot(string objectId, string stateId, string optionId, string screenshotName)
        {
            ChangeElementsParameters changeElementStateParameters = new ChangeElementsParameters(objectId, stateId, optionId);
            mapElementsModel.ChangeMapElementState(changeElementStateParameters);

            // Waiting until the end of the frame lets the state change render before the capture
            // is requested.
            yield return new WaitForEndOfFrame();

            TakeScreenshot(screenshotName);

            yield return null;
        }

        private void TakeScreenshot(string screenshotName)
        {
            // CreateDirectory does nothing if the folder already exists. The path is relative to
            // the working directory.
            Directory.CreateDirectory(directoryName);
            // A supersize of 2 doubles each dimension, so a 1920x1080 screen is saved as
            // 3840x2160.
            ScreenCapture.CaptureScreenshot(directoryName + screenshotName + ".png", 2);
        }

        private void PrepareScreenForCapture()
        {
            // Touch input is locked and every canvas found is disabled, so no UI or taps get into
            // the captures.
            TPTouchLocker.LockScreen(null);
            disabledCanvases = FindObjectsOfType<Canvas>();
            foreach (Canvas canvas in disabledCanvases)
                canvas.enabled = false;
        }

        private void ReloadScene()
        {
            ScreenManager.instance.LoadScene("MapScene", 3f, null);
        }

        void Start()
        {
            // Camera, controller and model are cached here. The capture coroutines use them
            // without null checks, so they depend on Start having run.
            directoryName = "Screenshots/" + LocalizationManager.CurrentLanguage + "/";

            cameraMapController = Map.CameraMapController;
            camera = Camera.main;

            restartAppText.gameObject.SetActive(false);

            mapElementsModel = Map.ElementsModel;
        }
    }
}
