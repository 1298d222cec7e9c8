/*
 * Editor-created asset holding a list of audio mixer snapshots, made through the TPConfigs create
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace FendaDex
{
    [CreateAssetMenu(fileName = "AudioSnapshotConfig", menuName = "TPConfigs/TPAudioSnapshotConfig")]
    public class TPAudioSnapshotConfig : ScriptableObject
    {
        public List<AudioMixerSnapshot> snapshotEntries;
    }
}
