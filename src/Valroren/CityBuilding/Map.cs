/*
 * Serves as the root of the city map scene and starts its systems in a fixed order. Awake
 * registers the static instance, shows the loading screen at full opacity and builds the
 * background manager. The Start coroutine first loads map element configs from every loaded story
 * package and builds the element model. It then adds the dialog, mission, screen-flow and HUD
 * components, builds the state view from the model and the customization flow, tries the intro and
 * hides the loading screen. Static accessors give other code these systems.
 */
using CityBuilding;
using CityBuilding.Narrative;
using Valroren.CityBuilding.ScreenFlow;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Valroren.CityBuilding
{
    public class Map : MonoBehaviour
    {
        public LoadingScreen loadingScreenPrefab;
        public float LoadingScreenTime;
        public GameObject Bound;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so the static accessors always point at the most
        /// recently awakened Map.
        /// </summary>
        static Map instance;

        LoadingScreen loadingScreen;
        MissionManager missionManager;
        MapElementsModel mapElementsModel;
        BGManager bgManager;
        CityBuildingHUDController hudController;
        MapScreenFlowController screenFlow;
        DialogManager dialogManager;
        CameraMapController cameraMapController;
        MapElementsStateView mapElementsStateView;

        /// <summary>
        /// Each accessor returns null when no map exists. Fields filled in Start are also null
        /// until their step runs; for example, ElementsModel stays null while package configs are
        /// still loading.
        /// </summary>
        public static MapElementsModel ElementsModel { get { return (instance != null) ? instance.mapElementsModel : null; } }
        public static MissionManager MissionManager { get { return (instance != null) ? instance.missionManager : null; } }
        public static BGManager BgManager { get { return (instance != null) ? instance.bgManager : null; } }
        public static CityBuildingHUDController HudController { get { return (instance != null) ? instance.hudController : null; } }
        public static MapScreenFlowController ScreenFlowController { get { return (instance != null) ? instance.screenFlow : null; } }
        public static DialogManager DialogManager { get { return (instance != null) ? instance.dialogManager : null; } }
        public static CameraMapController CameraMapController { get { return (instance != null) ? instance.cameraMapController : null; }}
        public static GameObject MapObject { get { return (instance != null) ? instance.gameObject : null; } }
        public static MapElementsStateView MapElementsStateView { get { return (instance != null) ? instance.mapElementsStateView : null; } }

        void OnDestroy()
        {
            instance = null;
        }

        System.Collections.IEnumerator Start()
        {
            // Yielding the nested enumerator runs it to the end before continuing, so
            // mapElementsModel exists before the state view needs it.
            yield return InitMapElements();
         
            cameraMapController = Camera.main.GetComponent<CameraMapController>();
            dialogManager = gameObject.AddComponent<DialogManager>();
            missionManager = gameObject.AddComponent<MissionManager>();
            // Setup runs right after AddComponent, before TryPlayIntro uses the mission manager.
            missionManager.Setup();

            InitScreenFlowAndHUD();

            // screenFlow is only set by InitScreenFlowAndHUD, so that call must come before this
            // read.
            CustomizationFlow customizationFlow = screenFlow.CustomizationFlow;
            mapElementsStateView = new MapElementsStateView(mapElementsModel, customizationFlow);

            missionManager.TryPlayIntro();

            // Hiding the screen last keeps it over the map for the whole set-up.
            loadingScreen.Hide();
        }

        void InitScreenFlowAndHUD()
        {
            screenFlow = gameObject.AddComponent<MapScreenFlowController>();
            // These values are set after AddComponent has already run the controller's Awake, so
            // they are only in place from its Start onward.
            screenFlow.LoadingScreenPrefab = loadingScreenPrefab;
            screenFlow.LoadingTime = LoadingScreenTime;

            hudController = gameObject.AddComponent<CityBuildingHUDController>();
            hudController.Init();
        }

        /// <summary>
        /// Works in two passes. Packages with a synchronous config are added to the pool at once.
        /// Async requests are collected first and then awaited one at a time in list order.
        /// </summary>
        System.Collections.IEnumerator InitMapElements()
        {
            List<IStoryPackage> loadedDLCs = StoryDLCManager.Instance.LoadedDLCs;

            List<AsyncOperation> requests = new List<AsyncOperation>();
            MapElementsPool mapElementsPool = new MapElementsPool();
            foreach(IStoryPackage dlc in loadedDLCs )
            {
                AsyncOperation request = dlc.GetChangeableObjectDlcConfigAsync();
                // A null request means the package gives its config synchronously.
                if(request == null)
                {
                    MapElementConfigsList mapElementConfig = dlc.GetChangleableObjectDlcConfig();
                    mapElementsPool.AddMapElements(mapElementConfig);
                    continue;
                }

                requests.Add(request);
            }

            foreach(AsyncOperation request in requests)
            {
                // Every request was started in the first loop, so they load side by side while
                // being awaited in order.
                yield return request;

                MapElementConfigsList config = null;
                // Only asset bundle and resource requests add a config. Any other AsyncOperation
                // is awaited but adds nothing. The explicit cast throws if the loaded asset is of
                // another type.
                if(request is AssetBundleRequest)
                {
                    AssetBundleRequest assetRequest = (request as AssetBundleRequest);
                    config = (MapElementConfigsList)assetRequest.asset;
                    mapElementsPool.AddMapElements(config);
                }

                else if(request is ResourceRequest)
                {
                    ResourceRequest resourceRequest = request as ResourceRequest;
                    config = (MapElementConfigsList)resourceRequest.asset;
                    mapElementsPool.AddMapElements(config);
                }
            }

            // The model is created only once every config has been added to the pool.
            mapElementsModel = new MapElementsModel(mapElementsPool);
        }

        void Awake()
        {
            instance = this;

            // The loading screen is created in Awake and forced fully opaque, so it covers the map
            // before Start begins loading.
            loadingScreen = TPApp.InstanceManager.InstantiateAs<LoadingScreen>(loadingScreenPrefab);
            var alphaController = loadingScreen.GetComponentInChildren<CanvasGroup>();
            alphaController.alpha = 1;

            bgManager = new BGManager(Bound);
        }
    }
}
