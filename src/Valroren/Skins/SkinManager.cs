/*
 * Merges skin entries from SkinConfig assets into per-group skins, then combines the active groups
 * into one lookup skin that skinnable components read through the static getters. The first access
 * to instance creates the manager and runs LoadSkinConfigs. That loads every SkinConfig under
 * Resources, merges each into the Skin stored under its skinGroup, marks the group named Default
 * active and builds the active skin. ActivateSkinGroup and DeactivateSkinGroup change the active
 * set, rebuild the active skin and then raise OnActiveSkinGroupsChanged. Wherever two entries
 * share a skinnableId, the one with the higher priority is kept, and on a tie the one merged later
 * replaces the earlier.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valroren.Skins
{
    /// <summary>
    /// Service that manages reading and applying themes/skins
    /// </summary>
    public class SkinManager
    {
        /// <summary>
        /// Raised after the active skin has been rebuilt, so subscribers that call the getters see
        /// the new entries; skinnable components subscribe their ApplySkins here.
        /// </summary>
        public static System.Action OnActiveSkinGroupsChanged;

        private static SkinManager _instance;
        /// <summary>
        /// Created only in LoadSkinConfigs, so a manager made with the public constructor alone
        /// must have that run before any activate, deactivate or unload call. Each value holds the
        /// merged entries of every SkinConfig sharing that skinGroup.
        /// </summary>
        private Dictionary<string, Skin> _skinGroups; // maps skingroup to skinconfig
        /// <summary>
        /// A name can be here while no loaded group has it (Default is added unconditionally),
        /// which BuildActiveSkin logs and skips.
        /// </summary>
        private HashSet<string> _activeSkinGroups; // active skin_groups

        /// <summary>
        /// Merged result of all active groups that every static getter reads; its dictionaries are
        /// created once in the constructor and afterwards only cleared and refilled.
        /// </summary>
        private Skin _activeSkin;

        /// <summary>
        /// Path relative to a Resources folder, passed to Resources.LoadAll.
        /// </summary>
        private const string SKINS_PATH = "Skins/";

        private const string REPEATED_ENTRY_WARNING_STRING = "SkinManager: two or more entries have the same id: {0}, selecting the one with higher priority";
        private const string ACTIVATE_INVALID_GROUP_ERROR = "SkinManager: Trying to activate an invalid skingroup: {0}";
        private const string DEACTIVATE_INVALID_SKINGROUP = "SkinManager: Trying to deactivate invalid skinGroup";
        private const string NULL_SKINCONFIG_ERROR = "SkinManager: null skinConfig found ({0})";
        private const string SKINCONFIG_VALIDATION_ERROR = "SkinManager: SkinConfig validation error {0}: {1}";

        /// <summary>
        /// Sets up an empty active skin and active set but leaves _skinGroups unset; the instance
        /// getter calls LoadSkinConfigs right after construction.
        /// </summary>
        public SkinManager()
        {
            _activeSkin = new Skin
            {
                imageSkins = new Dictionary<string, ImageSkin>(),
                textSkins = new Dictionary<string, TextSkin>(),
                prefabSkins = new Dictionary<string, PrefabSkin>(),
                layoutSkins = new Dictionary<string, LayoutSkin>(),
                rawImageSkins = new Dictionary<string, RawImageSkin>(),
                AudioSkins = new Dictionary<string, AudioSkin>(),
                TextEffects = new Dictionary<string, TextEffectSkin>()
            };

            _activeSkinGroups = new HashSet<string>();
        }

        public static SkinManager instance
        {
            get
            {
                // Lazy creation: the first instance access, including any static getter call,
                // loads all SkinConfig assets from Resources.
                if (_instance == null)
                {
                    _instance = new SkinManager();
                    _instance.LoadSkinConfigs();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Adds the group and merges it over the current active skin without clearing, so entries
        /// from groups already active stay unless the new group has the same id at equal or higher
        /// priority. Activating a group that is already active merges it again. Unknown groups are
        /// only logged and the event is not raised.
        /// </summary>
        public void ActivateSkinGroup(string skinGroup)
        {
            if (_skinGroups.ContainsKey(skinGroup))
            {
                _activeSkinGroups.Add(skinGroup);
                BuildActiveSkin();

                if(OnActiveSkinGroupsChanged != null)
                {
                    OnActiveSkinGroupsChanged();
                }
            }
            else
            {
                FendaDex.FenleLix.LogError("[SkinManager]: Trying to activate invalid skinGroup");
            }
        }

        /// <summary>
        /// Clearing before the rebuild is needed here, since merging alone cannot drop entries the
        /// removed group contributed. Example: A and B active and only B defines id x; after
        /// removing B the rebuild from A alone leaves no x. Removing a loaded but inactive group
        /// still rebuilds and raises the event.
        /// </summary>
        public void DeactivateSkinGroup(string skinGroup)
        {
            if (_skinGroups.ContainsKey(skinGroup))
            {
                _activeSkinGroups.Remove(skinGroup);
                BuildActiveSkin(true); // discard the current skin

                if (OnActiveSkinGroupsChanged != null)
                {
                    OnActiveSkinGroupsChanged();
                }
            }
            else
            {
                FendaDex.FenleLix.LogError(DEACTIVATE_INVALID_SKINGROUP);
            }
        }

        /// <summary>
        /// Each getter reads the merged active skin through instance, so the first lookup triggers
        /// the lazy load; it returns null when no active group defines the id.
        /// </summary>
        public static ImageSkin GetImageSkin(string skinnableId)
        {
            var imageSkins = instance._activeSkin.imageSkins;
            ImageSkin imageSkin;
            if(imageSkins.TryGetValue(skinnableId, out imageSkin))
            {
                return imageSkin;
            }

            return null;
        }

        public static TextSkin GetTextSkin(string skinnableId)
        {
            var textSkins = instance._activeSkin.textSkins;
            TextSkin textSkin;
            if (textSkins.TryGetValue(skinnableId, out textSkin))
            {
                return textSkin;
            }

            return null;
        }

        public static PrefabSkin GetPrefabSkin(string skinnableId)
        {
            var prefabSkins = instance._activeSkin.prefabSkins;
            PrefabSkin prefabSkin;
            if (prefabSkins.TryGetValue(skinnableId, out prefabSkin))
            {
                return prefabSkin;
            }

            return null;
        }

        public static LayoutSkin GetLayoutSkin(string skinnableId)
        {
            var layoutSkins = instance._activeSkin.layoutSkins;
            LayoutSkin layoutSkin;
            if (layoutSkins.TryGetValue(skinnableId, out layoutSkin))
            {
                return layoutSkin;
            }

            return null;
        }

        public static RawImageSkin GetRawImageSkin(string skinnableId)
        {
            var rawImageSkins = instance._activeSkin.rawImageSkins;
            RawImageSkin rawImageSkin;
            if (rawImageSkins.TryGetValue(skinnableId, out rawImageSkin))
            {
                return rawImageSkin;
            }

            return null;
        }

        /// <summary>
        /// Returns an AudioSkin for a skinnable ID
        /// </summary>
        /// <param name="skinnableId"></param>
        /// <returns></returns>
        public static AudioSkin GetAudioSkin(string skinnableId)
        {
            var audioSkins = instance._activeSkin.AudioSkins;
            AudioSkin audioSkin;
            if (audioSkins.TryGetValue(skinnableId, out audioSkin))
            {
                return audioSkin;
            }

            return null;
        }

        public static TextEffectSkin GetTextEffectSkin(string skinnableId)
        {
            var textEffectSkins = instance._activeSkin.TextEffects;
            TextEffectSkin textEffectSkin;
            if (textEffectSkins.TryGetValue(skinnableId, out textEffectSkin))
            {
                return textEffectSkin;
            }

            return null;
        }

        /// <summary>
        /// Public method to load a skin and add it to all skin mapping
        /// </summary>
        public void LoadSkinConfig(SkinConfig skinConfig)
        {
            if(skinConfig == null)
            {
                FendaDex.FenleLix.LogError(string.Format(NULL_SKINCONFIG_ERROR, "null"));
                return;
            }

            // early skinconfig validations to avoid errors later on
            string validationErrorMessage;
            // A config that fails validation contributes nothing; none of its entries are merged.
            if (!skinConfig.Validate(out validationErrorMessage))
            {
                FendaDex.FenleLix.LogError(string.Format(SKINCONFIG_VALIDATION_ERROR, skinConfig.name, validationErrorMessage));
                return;
            }

            // Runs after validation and before merging, where the priority values of entries are
            // compared.
            skinConfig.InitPriorities();

            LoadSkin(skinConfig);
        }

        /// <summary>
        /// Removes the whole merged group for the config's skinGroup, including entries merged from
        /// other configs with the same group name. Active groups are refused with a warning, since
        /// their entries are still in the active skin.
        /// </summary>
        public void UnloadSkinConfig(SkinConfig skinConfig)
        {
            Skin skin;
            if (_skinGroups.TryGetValue(skinConfig.skinGroup, out skin))
            {
                if (_activeSkinGroups.Contains(skinConfig.skinGroup))
                {
                    FendaDex.FenleLix.LogWarning("Cant unload active skin config!");
                    return;
                }

                _skinGroups.Remove(skinConfig.skinGroup);
            }
        }

        /// <summary>
        /// With discard false the active groups are merged over whatever _activeSkin already holds;
        /// with true it is cleared first and rebuilt from the active groups alone. Groups merge in
        /// HashSet enumeration order, which matters only when two groups give the same id an equal
        /// priority, where the later one wins.
        /// </summary>
        private void BuildActiveSkin(bool discardCurrentActiveSkinConfig=false)
        {
            if(discardCurrentActiveSkinConfig)
            {
                _activeSkin.imageSkins.Clear();
                _activeSkin.textSkins.Clear();
                _activeSkin.prefabSkins.Clear();
                _activeSkin.layoutSkins.Clear();
                _activeSkin.rawImageSkins.Clear();
                _activeSkin.AudioSkins.Clear();
                _activeSkin.TextEffects.Clear();
            }

            foreach(var skinGroup in _activeSkinGroups)
            {
                // Reached for an active name with no loaded group, such as Default when no config
                // uses it.
                if (!_skinGroups.ContainsKey(skinGroup))
                {
                    FendaDex.FenleLix.LogError(string.Format(ACTIVATE_INVALID_GROUP_ERROR, skinGroup));
                    continue;
                }

                ActivateSkin(_skinGroups[skinGroup]);
            }
        }

        private void ActivateSkin(Skin skin)
        {
            ActivateSkin(ref _activeSkin.imageSkins, ref skin.imageSkins);
            ActivateSkin(ref _activeSkin.textSkins, ref skin.textSkins);
            ActivateSkin(ref _activeSkin.prefabSkins, ref skin.prefabSkins);
            ActivateSkin(ref _activeSkin.layoutSkins, ref skin.layoutSkins);
            ActivateSkin(ref _activeSkin.rawImageSkins, ref skin.rawImageSkins);
            ActivateSkin(ref _activeSkin.AudioSkins, ref skin.AudioSkins);
            ActivateSkin(ref _activeSkin.TextEffects, ref skin.TextEffects);
        }

        /// <summary>
        /// Keeps the existing active entry only when its priority is strictly higher. Example:
        /// active x at priority 3; a new x at 3 replaces it, a new x at 2 is skipped.
        /// </summary>
        private void ActivateSkin<T>(ref Dictionary<string, T> activeSkinMap, ref Dictionary<string, T> newSkinMap) where T : BaseSkin
        {
            foreach(var skinnableId in newSkinMap.Keys)
            {
                var otherSkin = newSkinMap[skinnableId];
                T existingSkin;
                if (activeSkinMap.TryGetValue(skinnableId, out existingSkin))
                {
                    if(existingSkin.priority > otherSkin.priority)
                    {
                        continue;
                    }
                }

                activeSkinMap[skinnableId] = otherSkin;
            }
        }

        /// <summary>
        /// Creates the group's Skin the first time its name is seen; later configs with the same
        /// skinGroup merge into that same Skin.
        /// </summary>
        private void LoadSkin(SkinConfig config)
        {
            Skin skin;
            if (!_skinGroups.TryGetValue(config.skinGroup, out skin))
            {
                skin = new Skin
                {
                    imageSkins = new Dictionary<string, ImageSkin>(),
                    textSkins = new Dictionary<string, TextSkin>(),
                    prefabSkins = new Dictionary<string, PrefabSkin>(),
                    layoutSkins = new Dictionary<string, LayoutSkin>(),
                    rawImageSkins = new Dictionary<string, RawImageSkin>(),
                    AudioSkins = new Dictionary<string, AudioSkin>(),
                    TextEffects = new Dictionary<string, TextEffectSkin>()
                };

                _skinGroups[config.skinGroup] = skin;
            }

            LoadSkins(ref skin.textSkins, config.textSkins);
            LoadSkins(ref skin.imageSkins, config.imageSkins);
            LoadSkins(ref skin.prefabSkins, config.prefabSkins);
            LoadSkins(ref skin.layoutSkins, config.layoutSkins);
            LoadSkins(ref skin.rawImageSkins, config.rawImageSkins);
            LoadSkins(ref skin.AudioSkins, config.AudioSkins);
            LoadSkins(ref skin.TextEffects, config.TextEffects);
        }

        /// <summary>
        /// Merges one list of config entries into a group's map; the list must not be null. Any
        /// repeated id logs a warning even when the incoming entry then wins. Example: map has x at
        /// priority 1, list has x at 1 then x at 0: the first replaces it on the tie, the second is
        /// skipped, and two warnings are logged.
        /// </summary>
        private void LoadSkins<T>(ref Dictionary<string, T> skinMap, List<T> skins) where T : BaseSkin
        {
            var count = skins.Count;
            for (var i = 0; i < count; i++)
            {
                var skin = skins[i];
                T existingSkin;
                if(skinMap.TryGetValue(skin.skinnableId, out existingSkin))
                {
                    FendaDex.FenleLix.LogWarning(string.Format(REPEATED_ENTRY_WARNING_STRING, existingSkin.skinnableId));
                    if (existingSkin.priority > skin.priority)
                    {
                        continue;
                    }
                }

                // overwrite any existing mappings, if the incoming skins are a higher priority skin
                skinMap[skin.skinnableId] = skin;
            }
        }

        /// <summary>
        /// Marks Default active before any config loads, so the final rebuild includes that group
        /// if a config defines it.
        /// </summary>
        private void LoadSkinConfigs()
        {
            _skinGroups = new Dictionary<string, Skin>();
            _activeSkinGroups.Add("Default");

            var skins = Resources.LoadAll<SkinConfig>(SKINS_PATH);

            if (skins != null)
            {
                foreach (var skin in skins)
                {
                    LoadSkinConfig(skin);
                }
            }

            // Clears and builds the active skin once, after all configs are merged.
            BuildActiveSkin(true);
        }
    }
}
