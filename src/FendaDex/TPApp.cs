/*
 * Static entry point that starts the game's services once and tracks them until they are ready.
 * Initialize creates a persistent host object, shows an optional splash screen, builds each
 * service in a fixed order and registers most of them as components. It then runs pending game
 * fixtures and polls the components every frame until all report Initialized. The host forwards
 * pause, focus, quit and destroy events back here, and these fan out to the registered components
 * in registration order. Reset clears the state so a new Initialize can run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FendaDex.Ads;
using FendaDex.Fixture;
using FendaDex.Rating;
using FendaDex.InteractionAndInterface;
using FendaDex.Persistence;
using FendaDex.SaveArchive;
using FendaDex.Shop;
using FendaDex.Shop.Internal;
using UnityEngine;

namespace FendaDex
{
    public static partial class TPApp
    {
        #region Constants
        private const string GAME_FIX_VERSION_KEY = "GameFixVersion";
        private const string SAVE_FILES_FOLDER = "SaveFiles";
        private const string LOG_TAG = "[TPApp] ";
        public const int LIBRARY_FIXTURE_VERSION = 1;
        #endregion

        #region Fields
        /// <summary>
        /// Registered components in creation order. This order is also the order of initialization,
        /// lifecycle notifications and persistence.
        /// </summary>
        private static readonly List<ITPAppComponent> components = new List<ITPAppComponent>();
        private static TPAppHost host;
        private static TPArguments arguments;
        private static LoadingScreenBase splashLoadingScreen;
        /// <summary>
        /// True from the start of Initialize until WaitForComponents finishes, so a second call
        /// made during the wait is rejected, as is one made after it.
        /// </summary>
        private static bool initializing;
        #endregion

        #region Properties
        public static bool IsInitialized { get; private set; }
        public static TPInstanceManager InstanceManager { get; private set; }
        public static MonoBehaviour CoroutineManager { get { return host; } }
        public static IAudioManager Audio { get; private set; }
        public static IRemoteConfig RemoteConfig { get; private set; }
        public static ITPRealWorldClocks Clocks { get; private set; }
        public static ICredits Credits { get; private set; }
        public static ITPLocalSave LocalSave { get; private set; }
        public static IShop Shop { get; private set; }
        public static TPAds Ads { get; private set; }
        public static TPRating Rating { get; private set; }
        internal static IIAPManager IAP { get; private set; }
        internal static ISaveArchive SaveArchive { get; private set; }
        internal static ISaveFileEncoder SaveFileEncoder { get; private set; }
        public static event Action ScreenSizeChangedEvent;
        #endregion

        #region Public Methods
        public static void Initialize(TPArguments args, LoadingScreenBase loadingScreen)
        {
            if (IsInitialized || initializing)
            {
                FenleLix.LogWarning(LOG_TAG + "Already initialized");
                return;
            }
            initializing = true;
            arguments = args;
            FenleLix.Log(LOG_TAG + "Initializing");

            // The host must exist before WaitForComponents is started on it as a coroutine.
            CreateHost();
            InstanceManager = new TPInstanceManager();
            ShowSplash(loadingScreen);
            CreateComponents();
            RunFixtures();
            ((TPCreditManager)Credits).Reload();
            host.StartCoroutine(WaitForComponents());
        }

        public static void ForceScreenResizeEvent()
        {
            if (ScreenSizeChangedEvent != null)
            {
                ScreenSizeChangedEvent();
            }
        }
        #endregion

        #region Start Sequence
        private static void CreateHost()
        {
            GameObject hostObject = new GameObject("TPApp");
            UnityEngine.Object.DontDestroyOnLoad(hostObject);
            host = hostObject.AddComponent<TPAppHost>();
            FenleLix.Log(LOG_TAG + "Host created");
        }

        private static void ShowSplash(LoadingScreenBase loadingScreen)
        {
            splashLoadingScreen = loadingScreen;
            if (splashLoadingScreen != null)
            {
                splashLoadingScreen.Show();
            }
        }

        /// <summary>
        /// Order matters, because each component is initialized as it is added and later ones take
        /// earlier ones as inputs. The shop needs IAP and credits, a save-archive restore reloads
        /// credits, and social and local save need the save archive and encoder. IAP, Ads and
        /// Rating are not registered, so they receive no lifecycle notifications.
        /// </summary>
        private static void CreateComponents()
        {
            TPRealWorldClocks clocks = TPRealWorldClocks.Create();
            Clocks = clocks;
            AddComponent(clocks, "RealWorldClocks");

            TPRemoteConfig remoteConfig = new TPRemoteConfig();
            RemoteConfig = remoteConfig;
            AddComponent(remoteConfig, "RemoteConfig");

            TPAudio audio = new TPAudio();
            Audio = audio;
            AddComponent(audio, "Audio");
            ApplyPlayerAudioConfig();

            TPCreditManager credits = TPCreditManager.Create();
            Credits = credits;
            AddComponent(credits, "Credits");

            TPSession session = new TPSession();
            Ads = new TPAds(session);
            AddComponent(session, "Session");
            Ads.RegisterNetworks();
            Rating = new TPRating();

            TPIAPManager iap = new TPIAPManager();
            IAP = iap;
            TPShopManager shop = TPShopManager.Create(iap, credits);
            Shop = shop;
            AddComponent(shop, "Shop");

            TPSaveArchive saveArchive = TPSaveArchiveFactory.Create(arguments.GameSaveManager, new FixtureVersions(), LibraryFilePaths());
            SaveArchive = saveArchive;
            AddComponent(saveArchive, "SaveArchive");
            // A restored save replaces the stored credits, so the in-memory dictionary is reloaded
            // to match.
            saveArchive.SaveRestored += credits.Reload;
            SaveFileEncoder = new SaveFileEncoder();
            CreateSocialComponents(arguments.GameSaveManager, saveArchive, SaveFileEncoder);

            TPLocalSave localSave = new TPLocalSave(saveArchive, SaveFileEncoder, Path.Combine(Application.persistentDataPath, SAVE_FILES_FOLDER));
            LocalSave = localSave;
            AddComponent(localSave, "LocalSave");
        }

        /// <summary>
        /// Initialize is called straight away, so a component's setup runs before later components
        /// are created. Readiness is checked separately, through Initialized.
        /// </summary>
        private static void AddComponent(ITPAppComponent component, string name)
        {
            components.Add(component);
            component.Initialize();
            FenleLix.Log(LOG_TAG + name + " created");
        }

        private static void ApplyPlayerAudioConfig()
        {
            IPlayerAudioConfigProvider audioConfig = arguments.PlayerAudioConfigProvider;
            if (audioConfig == null)
            {
                return;
            }
            FenleLix.Log(LOG_TAG + string.Format("Audio config: music {0}, sound {1}", audioConfig.IsMusicEnabled, audioConfig.IsSoundFXEnabled));
        }

        private static string[] LibraryFilePaths()
        {
            return new[] { TPPlayerPrefs.FilePath, TPObjectSerializer.Instance.FilePath };
        }

        /// <summary>
        /// Runs each fixture version from the stored one plus one up to the provider's target, and
        /// saves the version after every step. If a fixture throws, the loop stops with the
        /// completed steps recorded, and the failed one runs again on the next start. Versions with
        /// no entry or a null action are still marked done. For example, stored 2 with target 5
        /// runs 3, 4 and 5 and stores 5; stored 6 with target 5 runs nothing and logs version 6.
        /// </summary>
        private static void RunFixtures()
        {
            IFixturesProvider provider = arguments.GameFixturesProvider;
            if (provider == null)
            {
                return;
            }
            int currentVersion = TPPlayerPrefs.Get(GAME_FIX_VERSION_KEY, 0);
            int targetVersion = provider.TargetVersion;
            Dictionary<int, Action> fixtures = provider.GetFixturesByVersion();
            for (int version = currentVersion + 1; version <= targetVersion; version++)
            {
                Action fixture;
                if (fixtures.TryGetValue(version, out fixture) && fixture != null)
                {
                    FenleLix.Log(LOG_TAG + "Running fixture " + version);
                    fixture();
                }
                TPPlayerPrefs.Set(GAME_FIX_VERSION_KEY, version);
            }
            FenleLix.Log(LOG_TAG + string.Format("Fixture version {0} (target {1})", Math.Max(currentVersion, targetVersion), targetVersion));
        }

        /// <summary>
        /// Polls once per frame, and an empty component list counts as ready. IsInitialized turns
        /// true only here, and TPLoadingScreenManager waits on it.
        /// </summary>
        private static System.Collections.IEnumerator WaitForComponents()
        {
            while (!components.TrueForAll(c => c.Initialized()))
            {
                yield return null;
            }
            initializing = false;
            IsInitialized = true;
            FenleLix.Log(LOG_TAG + "Initialized");
        }
        #endregion

        #region Application Events
        internal static void NotifyPause(bool paused)
        {
            // Iterating over a copy keeps the loop valid if a callback changes the component list.
            // On pause, each component is notified first and then asked to persist.
            foreach (ITPAppComponent component in components.ToArray())
            {
                if (paused)
                {
                    component.NotifyAppPause();
                    component.ForcePersist();
                }
                else
                {
                    component.NotifyAppResume();
                }
            }
        }

        internal static void NotifyFocus(bool focus)
        {
            foreach (ITPAppComponent component in components.ToArray())
            {
                if (focus)
                {
                    component.NotifyGotFocus();
                }
                else
                {
                    component.NotifyLostFocus();
                }
            }
        }

        internal static void NotifyQuit()
        {
            // Persist comes before Shutdown, so each component saves while it is still running.
            foreach (ITPAppComponent component in components.ToArray())
            {
                component.ForcePersist();
                component.Shutdown();
            }
        }

        /// <summary>
        /// Called from the host's OnDestroy. Afterwards IsInitialized and initializing are false,
        /// so Initialize can run again and create a fresh host.
        /// </summary>
        internal static void Reset()
        {
            TPBackKeyManager.Reset();
            components.Clear();
            host = null;
            IsInitialized = false;
            initializing = false;
            InstanceManager = null;
            Audio = null;
            RemoteConfig = null;
            Clocks = null;
            Credits = null;
            LocalSave = null;
            Shop = null;
            Ads = null;
            Rating = null;
            IAP = null;
            SaveArchive = null;
            SaveFileEncoder = null;
        }
        #endregion

        /// <summary>
        /// Supplies the save archive with the stored game fixture version and the library's
        /// constant fixture version.
        /// </summary>
        private class FixtureVersions : IFixtureVersionsProvider
        {
            public int GameFixtureVersion
            {
                get { return TPPlayerPrefs.Get(GAME_FIX_VERSION_KEY, 0); }
            }

            public int TPFixtureVersion
            {
                get { return LIBRARY_FIXTURE_VERSION; }
            }
        }
    }
}
