// Stand-in for UnityEngine.AudioSource and AudioListener (headless: nothing is heard; a source plays for its clip's length on unscaled time).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();
        const float Epsilon = 1e-4f;

        [SerializeField] AudioClip m_Clip;
        [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] float m_SpatialBlend;
        bool playing;
        bool paused;
        bool wasActive;
        float elapsed;
        readonly List<float> oneShots = new List<float>();

        static AudioSource()
        {
            Engine.BeforeFrame += Tick;
            Engine.OnReset += () => sources.Clear();
        }

        public AudioSource()
        {
            sources.Add(this);
        }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_OutputAudioMixerGroup; }
            set { m_OutputAudioMixerGroup = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public float time
        {
            get
            {
                if (m_Clip == null || elapsed <= 0f) return 0f;
                float length = m_Clip.length;
                return m_Loop && length > 0f ? elapsed % length : Mathf.Min(elapsed, length);
            }
            set { elapsed = Mathf.Max(0f, value); }
        }

        public bool isPlaying
        {
            get { return (playing && !paused) || oneShots.Count > 0; }
        }

        public void Play()
        {
            if (paused)
            {
                paused = false;
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                playing = false;
                return;
            }
            if (m_Clip == null)
            {
                playing = false;
                return;
            }
            playing = true;
            elapsed = 0f;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            if (playing) elapsed = -Mathf.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShots.Add(clip.length);
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            elapsed = 0f;
            oneShots.Clear();
        }

        static void Tick()
        {
            float dt = Time.unscaledDeltaTime;
            foreach (var s in sources.ToArray())
            {
                if (s.destroyed || s.gameObject == null)
                {
                    sources.Remove(s);
                    continue;
                }
                if (!s.isActiveAndEnabled)
                {
                    if (s.wasActive) s.Stop();
                    s.wasActive = false;
                    continue;
                }
                // With playOnAwake set, a newly active source starts its clip on the next engine
                // tick, and again after each reactivation, whereas Unity starts it as the
                // component wakes.
                if (!s.wasActive)
                {
                    s.wasActive = true;
                    if (s.m_PlayOnAwake && !s.playing) s.Play();
                    continue;
                }
                if (AudioListener.pause) continue;
                for (int i = s.oneShots.Count - 1; i >= 0; i--)
                {
                    s.oneShots[i] -= dt;
                    if (s.oneShots[i] <= Epsilon) s.oneShots.RemoveAt(i);
                }
                if (!s.playing || s.paused) continue;
                // Playback advances by unscaled frame time alone and ignores pitch, so a clip ends
                // after its length in real seconds, whereas Unity's pitch changes the playback
                // speed.
                s.elapsed += dt;
                if (!s.m_Loop && (s.m_Clip == null || s.elapsed >= s.m_Clip.length - Epsilon))
                {
                    s.playing = false;
                    s.elapsed = 0f;
                }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        static float volumeValue = 1f;

        static AudioListener()
        {
            Engine.OnReset += () =>
            {
                volumeValue = 1f;
                pause = false;
            };
        }

        public static float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public static bool pause { get; set; }
    }
}
