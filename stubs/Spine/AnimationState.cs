// Stand-in for the Spine runtime's AnimationState, TrackEntry, Animation and Skeleton (renderer: plain): tracks advance on the engine's frames, an animation completes after its duration (Complete; a non-looping one then ends, End, and the queued one starts, Start); nothing is posed or drawn.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }

        public float Duration { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        internal int completions;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public event AnimationState.TrackEntryDelegate Start;
        public event AnimationState.TrackEntryDelegate End;
        public event AnimationState.TrackEntryDelegate Complete;

        public int TrackIndex { get; private set; }

        public Animation Animation { get; private set; }

        public bool Loop { get; set; }

        public float Delay { get; set; }

        public float TrackTime { get; set; }

        public TrackEntry Next
        {
            get { return next; }
        }

        internal void OnStart()
        {
            if (Start != null)
            {
                Start(this);
            }
        }

        internal void OnEnd()
        {
            if (End != null)
            {
                End(this);
            }
        }

        internal void OnComplete()
        {
            if (Complete != null)
            {
                Complete(this);
            }
        }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        // Frame times add up with rounding errors: a time this close to a boundary counts as reaching it.
        const float Epsilon = 1e-4f;

        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        readonly Func<string, Animation> findAnimation;

        internal AnimationState(Func<string, Animation> findAnimation)
        {
            this.findAnimation = findAnimation;
        }

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, Find(animationName), loop);
            var current = GetCurrent(trackIndex);
            Put(trackIndex, entry);
            if (current != null)
            {
                current.next = null;
                FireEnd(current);
            }
            if (GetCurrent(trackIndex) == entry)
            {
                FireStart(entry);
            }
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(trackIndex, Find(animationName), loop);
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                entry.Delay = delay;
                Put(trackIndex, entry);
                FireStart(entry);
                return entry;
            }
            while (last.next != null)
            {
                last = last.next;
            }
            last.next = entry;
            if (delay <= 0)
            {
                float duration = last.Animation.Duration;
                // For looping and non-looping entries alike, this waits for the next whole
                // multiple of the duration and subtracts no mix time, and a zero duration gives 0.
                // For example, with Duration 2, TrackTime 3.1 and delay 0 the delay becomes 2 × (1
                // + 1) = 4, where Spine would give 3.1 for a non-looping entry.
                delay = duration > 0 ? delay + duration * (1 + (int)((last.TrackTime + Epsilon) / duration)) : 0;
            }
            entry.Delay = Math.Max(0, delay);
            return entry;
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                UpdateTrack(i, delta, 0);
            }
        }

        void UpdateTrack(int index, float delta, int depth)
        {
            var entry = GetCurrent(index);
            if (entry == null || depth > 100)
            {
                return;
            }
            if (entry.Delay > 0)
            {
                entry.Delay -= delta;
                if (entry.Delay > 0)
                {
                    return;
                }
                delta = -entry.Delay;
                entry.Delay = 0;
            }
            entry.TrackTime += delta;
            float time = entry.TrackTime + Epsilon;
            float duration = entry.Animation.Duration;
            int expected = duration <= 0 ? 1 : entry.Loop ? (int)Math.Min(int.MaxValue, Math.Floor(time / duration)) : (time >= duration ? 1 : 0);
            while (entry.completions < expected)
            {
                entry.completions = expected - entry.completions > 1000 ? expected : entry.completions + 1;
                FireComplete(entry);
                if (GetCurrent(index) != entry)
                {
                    return;
                }
            }
            var next = entry.next;
            if (next != null)
            {
                if (time < next.Delay)
                {
                    return;
                }
                float over = Math.Max(0, entry.TrackTime - next.Delay);
                next.Delay = 0;
                entry.next = null;
                Put(index, next);
                FireEnd(entry);
                if (GetCurrent(index) != next)
                {
                    return;
                }
                FireStart(next);
                if (GetCurrent(index) == next)
                {
                    UpdateTrack(index, over, depth + 1);
                }
            }
            else if (!entry.Loop && time >= duration)
            {
                // Spine keeps a finished non-looping entry current, holding its last pose, because
                // its TrackEnd is unbounded by default; this stub clears the track here instead.
                Put(index, null);
                FireEnd(entry);
            }
        }

        Animation Find(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException("animationName", "animationName cannot be null.");
            }
            var animation = findAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            }
            return animation;
        }

        void Put(int index, TrackEntry entry)
        {
            while (tracks.Count <= index)
            {
                tracks.Add(null);
            }
            tracks[index] = entry;
        }

        void FireStart(TrackEntry entry)
        {
            entry.OnStart();
            if (Start != null)
            {
                Start(entry);
            }
        }

        void FireEnd(TrackEntry entry)
        {
            entry.OnEnd();
            if (End != null)
            {
                End(entry);
            }
        }

        void FireComplete(TrackEntry entry)
        {
            entry.OnComplete();
            if (Complete != null)
            {
                Complete(entry);
            }
        }
    }

    public class Skeleton
    {
        string skin;

        internal Skeleton()
        {
        }

        public void SetSkin(string skinName)
        {
            // Only the name is stored: Spine's SetSkin(string) throws an ArgumentException for a
            // skin the skeleton data lacks, while here any name is accepted.
            skin = skinName;
        }
    }
}
