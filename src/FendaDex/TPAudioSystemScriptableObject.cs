/*
 * Editor-created asset listing named sounds, each with clips, a mixer group, a loop flag, pitch
 * and volume ranges, a simultaneous limit and a cooldown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using FendaDex.DataStructures;

namespace FendaDex
{
    [System.Serializable]
    public class TPAudioConfigEntry
    {
        public string soundName;
        public List<AudioClip> audioClips;

        public AudioMixerGroup audioGroup;

        public bool isLoop = true;

        public FloatRange Pitch = Vector2.one;
        public FloatRange Volume = Vector2.one;

        /// <summary>
        /// Defaults are one simultaneous instance and looping on.
        /// </summary>
        public int simultaneous = 1;
        public double cooldown;
    }

    [CreateAssetMenu(fileName = "AudioConfig", menuName = "TPConfigs/TPAudioConfig")]
    public class TPAudioConfig : ScriptableObject
    {
        public List<TPAudioConfigEntry> audioEntries;
    }
}
