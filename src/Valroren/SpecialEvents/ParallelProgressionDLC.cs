/*
 * Loads the assets of one special-event download from a Unity asset bundle by fixed asset names:
 * the access button, the map layout and background, the event and progression configs, the skin,
 * the audio, the HUD, the localization source and the popup screen configs. Every getter makes its
 * own call to the `DLCExplorer` built from that bundle. `ParallelProgressionEventManager` owns one
 * instance, reads the configs through its `dlc` property, and calls `UnloadAll` as the last step
 * of `UnloadConfigs`, after all its other lookups.
 */
using I2.Loc;
using Match3;
using Valroren.HUD;
using Valroren.ScreenFlow;
using Valroren.Skins;
using Valroren.Utils;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    public class ParallelProgressionDLC
    {
        private const string MAP_BUTTON_ASSET_PATH = "EventAccessHUDButton.prefab";
        private const string EVENT_CONFIG_ASSET_PATH = "EventConfig.asset";
        private const string EVENT_PROGRESSION_CONFIG_PATH = "ParallelProgressionConfig1.asset";
        private const string EVENT_MAP_ASSET_PATH = "EventMap.prefab";
        private const string MAP_BACKGROUND_ASSET_PATH = "EventBackground.prefab";
        private const string BOTTOM_TIMER_HUD_CONFIG = "BottomTimerHUD.asset";
        private const string EXIT_BUTTON_HUD_CONFIG = "ExitButtonHUD.asset";

        private const string REWARD_POPUP_CONFIG = "RewardPopupConfig.asset";
        private const string INFO_POPUP_CONFIG = "InfoPopupConfig.asset";
        private const string END_OF_EVENT_CONFIG = "EndOfEventPopupConfig.asset";
        private const string EVENT_START_POPUP_CONFIG = "EventStartPopupConfig.asset";

        private const string SKIN_CONFIG_PATH = "EventSkin.asset";
        private const string LOCALIZATION_SOURCE_PATH = "I2LanguagesEvent.prefab";
        private const string AUDIO_CONFIG_PATH = "EventAudioConfig.asset";

        /// <summary>
        /// Created once in the constructor and used by every getter, so the bundle passed in has to
        /// stay loaded until `UnloadAll`.
        /// </summary>
        private DLCExplorer _dlcExplorer = null;

        public ParallelProgressionDLC(AssetBundle assetBundle)
        {
            _dlcExplorer = new DLCExplorer(assetBundle);
        }

        public GameObject GetEventMapButton()
        {
            return _dlcExplorer.GetAsset<GameObject>(MAP_BUTTON_ASSET_PATH);
        }

        public ParallelProgressionEvent GetEventConfig()
        {
            return _dlcExplorer.GetAsset<ParallelProgressionEvent>(EVENT_CONFIG_ASSET_PATH);
        }

        /// <summary>
        /// The lookup asks for the `EventProgressionConfig` type and returns it as a
        /// `ProgressionConfig`. `StartEvent` counts its `stages` to set how many stages the event
        /// has.
        /// </summary>
        public ProgressionConfig GetEventProgressionConfig()
        {
            return _dlcExplorer.GetAsset<EventProgressionConfig>(EVENT_PROGRESSION_CONFIG_PATH);
        }

        public GameObject GetEventMapBackground()
        {
            return _dlcExplorer.GetAsset<GameObject>(MAP_BACKGROUND_ASSET_PATH);
        }

        public GameObject GetEventMapLayout()
        {
            return _dlcExplorer.GetAsset<GameObject>(EVENT_MAP_ASSET_PATH);
        }

        public SkinConfig GetSkinConfig()
        {
            return _dlcExplorer.GetAsset<SkinConfig>(SKIN_CONFIG_PATH);
        }

        public TPAudioConfig GetAudioConfig()
        {
            return _dlcExplorer.GetAsset<TPAudioConfig>(AUDIO_CONFIG_PATH);
        }

        /// <summary>
        /// Builds a new list on each call with exactly two entries in fixed order: the bottom timer
        /// first, then the exit button. Callers get their own list, which they may change.
        /// </summary>
        public List<HUDElementConfig> GetHUDConfigs()
        {
            var hudConfigs = new List<HUDElementConfig>();
            hudConfigs.Add(_dlcExplorer.GetAsset<HUDElementConfig>(BOTTOM_TIMER_HUD_CONFIG));
            hudConfigs.Add(_dlcExplorer.GetAsset<HUDElementConfig>(EXIT_BUTTON_HUD_CONFIG));

            return hudConfigs;
        }

        /// <summary>
        /// The localization source lives as a component on a prefab, so the prefab is fetched as a
        /// `GameObject` and the `LanguageSource` is taken from it. The assert only checks that the
        /// component exists, not that the prefab was found.
        /// </summary>
        public LanguageSource GetLanguageSource()
        {
            var languageSource = _dlcExplorer.GetAsset<GameObject>(LOCALIZATION_SOURCE_PATH).GetComponent<LanguageSource>();
            FenleLix.Assert(languageSource != null);

            return languageSource;
        }

        public ScreenConfig GetRewardPopupConfig()
        {
            return _dlcExplorer.GetAsset<ScreenConfig>(REWARD_POPUP_CONFIG);
        }

        public ScreenConfig GetInfoPopupConfig()
        {
            return _dlcExplorer.GetAsset<ScreenConfig>(INFO_POPUP_CONFIG);
        }

        public ScreenConfig GetEndOfEventPopupConfig()
        {
            return _dlcExplorer.GetAsset<ScreenConfig>(END_OF_EVENT_CONFIG);
        }

        public ScreenConfig GetEventStartPopupConfig()
        {
            return _dlcExplorer.GetAsset<ScreenConfig>(EVENT_START_POPUP_CONFIG);
        }

        /// <summary>
        /// Releases the explorer's assets. `UnloadConfigs` calls this last, after every other
        /// lookup it needs.
        /// </summary>
        public void UnloadAll()
        {
            _dlcExplorer.UnloadAll();
        }
    }
}
