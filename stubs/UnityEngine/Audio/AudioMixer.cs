// Stand-in for UnityEngine.Audio's AudioMixer, AudioMixerGroup and AudioMixerSnapshot (headless: groups, snapshots and exposed values are kept; nothing is mixed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    public class AudioMixer : ScriptableObject
    {
        static readonly List<AudioMixer> mixers = new List<AudioMixer>();

        [SerializeField] string[] groups = new string[0];
        [SerializeField] string[] snapshots = new string[0];

        readonly List<AudioMixerGroup> groupList = new List<AudioMixerGroup>();
        readonly List<AudioMixerSnapshot> snapshotList = new List<AudioMixerSnapshot>();
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        bool built;
        string currentSnapshot;

        static AudioMixer()
        {
            Engine.OnReset += () => mixers.Clear();
        }

        public AudioMixer()
        {
            mixers.Add(this);
        }

        internal static AudioMixer First
        {
            get
            {
                mixers.RemoveAll(m => m.destroyed);
                return mixers.FirstOrDefault();
            }
        }

        public AudioMixerUpdateMode updateMode { get; set; }

        public string currentSnapshotName
        {
            get
            {
                Build();
                return currentSnapshot;
            }
        }

        public float currentSnapshotTransitionTime { get; private set; }

        void Build()
        {
            if (built) return;
            built = true;
            Group("Master");
            foreach (var path in groups ?? new string[0])
            {
                if (!string.IsNullOrEmpty(path)) Group(path);
            }
            foreach (var snapshotName in snapshots ?? new string[0])
            {
                if (!string.IsNullOrEmpty(snapshotName)) Snapshot(snapshotName);
            }
            if (snapshotList.Count == 0) Snapshot("Snapshot");
            currentSnapshot = snapshotList[0].name;
        }

        AudioMixerGroup Group(string path)
        {
            path = path.Trim('/');
            if (path != "Master" && !path.StartsWith("Master/")) path = "Master/" + path;
            var existing = groupList.FirstOrDefault(g => g.path == path);
            if (existing != null) return existing;
            var slash = path.LastIndexOf('/');
            if (slash > 0) Group(path.Substring(0, slash));
            var group = new AudioMixerGroup(this, path);
            groupList.Add(group);
            return group;
        }

        AudioMixerSnapshot Snapshot(string snapshotName)
        {
            var existing = snapshotList.FirstOrDefault(s => s.name == snapshotName);
            if (existing != null) return existing;
            var snapshot = new AudioMixerSnapshot(this, snapshotName);
            snapshotList.Add(snapshot);
            return snapshot;
        }

        /// <summary>
        /// When no group path contains subPath, this stub creates that group under Master and
        /// returns it, whereas Unity returns an empty array.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            Build();
            if (string.IsNullOrEmpty(subPath)) return groupList.ToArray();
            var wanted = subPath.Trim('/');
            var found = groupList.Where(g => g.path.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            if (found.Length > 0) return found;
            return new[] { Group(wanted) };
        }

        /// <summary>
        /// An unknown name creates a new snapshot here, whereas Unity returns null for a snapshot
        /// the mixer lacks.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            Build();
            if (string.IsNullOrEmpty(name)) return null;
            return Snapshot(name);
        }

        /// <summary>
        /// Any non-empty name is stored and gives true here, whereas Unity returns false for a name
        /// that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && values.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && values.Remove(name);
        }

        /// <summary>
        /// Only the snapshot with the largest weight becomes current, the earliest on a tie,
        /// whereas Unity blends all the given snapshots by their weights.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0) return;
            int best = 0;
            for (int i = 1; i < snapshots.Length; i++)
            {
                float w = weights != null && i < weights.Length ? weights[i] : 0f;
                float bw = weights != null && best < weights.Length ? weights[best] : 0f;
                if (w > bw) best = i;
            }
            if (snapshots[best] != null) Transitioned(snapshots[best].name, timeToReach);
        }

        internal void Transitioned(string snapshotName, float timeToReach)
        {
            Build();
            Snapshot(snapshotName);
            currentSnapshot = snapshotName;
            currentSnapshotTransitionTime = timeToReach;
        }
    }

    public class AudioMixerGroup : Object
    {
        readonly AudioMixer mixer;

        internal AudioMixerGroup()
        {
        }

        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            this.mixer = mixer;
            this.path = path;
            var slash = path.LastIndexOf('/');
            name = slash >= 0 ? path.Substring(slash + 1) : path;
        }

        internal string path { get; private set; }

        public AudioMixer audioMixer
        {
            get { return mixer != null ? mixer : AudioMixer.First; }
        }
    }

    public class AudioMixerSnapshot : Object
    {
        readonly AudioMixer mixer;

        internal AudioMixerSnapshot()
        {
        }

        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            this.mixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer
        {
            get { return mixer != null ? mixer : AudioMixer.First; }
        }

        public void TransitionTo(float timeToReach)
        {
            var target = audioMixer;
            if (target != null) target.Transitioned(name, timeToReach);
        }
    }
}
