/*
 * On Awake, clears the audio system's configs and registers this object's configs, both directly
 * referenced ones and ones loaded by Resources path. It then starts one background track picked at
 * random from BGMTriggers and removes the config entries of the triggers that were not picked.
 * After that it drops its direct config references and unloads unused assets. The order matters:
 * the trigger must be registered before it is played. On destroy, the track is stopped.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class AudioLoader : MonoBehaviour
    {
        [SerializeField]
        List<TPAudioConfig> AudioConfigs;

        [SerializeField]
        [Tooltip("List of Configs to be loaded from Resources folder")]
        List<string> WeakRefAudioConfigs;

        [SerializeField]
        [Tooltip("List of BGM trigger variations")]
        List<string> BGMTriggers;

        void LoadAudioConfigs()
        {
            for (int i = 0; i < AudioConfigs.Count; i++)
            {
                TPAudioConfig cfg = AudioConfigs[i];
                TPApp.Audio.AddCustomConfig(cfg);
            }

            for (int i = 0; i < WeakRefAudioConfigs.Count; i++)
            {
                string cfgPath = WeakRefAudioConfigs[i];
                TPAudioConfig cfg = Resources.Load<TPAudioConfig>(cfgPath);
                // A path that loads nothing is logged as a warning and skipped; the other configs
                // still load.
                if (cfg == null)
                {
                    FenleLix.LogWarning(string.Format("AudioLoader: invalid config path:{0}", cfgPath));
                }
                else
                {
                    TPApp.Audio.AddCustomConfig(cfg);
                }
            }
        }

        TPAudioHandle bgmHandle;
        void PlayBGM()
        {
            // With no triggers, nothing plays and bgmHandle stays null, which OnDestroy checks
            // for.
            if (BGMTriggers == null || BGMTriggers.Count == 0)
            {
                return;
            }

            // The integer Random.Range excludes its upper bound, so index runs from 0 to Count -
            // 1.
            int index = Random.Range(0, BGMTriggers.Count);

            bgmHandle = TPApp.Audio.PlaySound(BGMTriggers[index], true, -1);

            for (int i = 0; i < BGMTriggers.Count; i++)
            {
                if (i == index)
                {
                    continue;
                }
                TPApp.Audio.RemoveAudioConfigEntry(BGMTriggers[i]);
            }
        }

        void OnDestroy ()
        {
            if (bgmHandle != null)
            {
                bgmHandle.Stop();
            }
        }

        void Awake()
        {
            TPApp.Audio.RemoveAllConfigs();
            LoadAudioConfigs();
            PlayBGM();
            // Runs after registration, so this component no longer holds those assets when
            // Resources.UnloadUnusedAssets runs.
            AudioConfigs.Clear();
            Resources.UnloadUnusedAssets();
        }
    }
}
