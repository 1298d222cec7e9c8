// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (headless: plays for its duration on scaled time, then its particles live out their lifetime; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        static readonly List<ParticleSystem> systems = new List<ParticleSystem>();

        [SerializeField] bool m_Looping;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_Duration = 1f;
        [SerializeField] float m_StartLifetime = 1f;
        [SerializeField] Color m_StartColor = Color.white;
        bool playing;
        bool paused;
        bool wasActive;
        float playTime;
        float lingerUntil = -1f;

        static ParticleSystem()
        {
            Engine.OnUpdate += Tick;
            Engine.OnReset += () => systems.Clear();
        }

        public ParticleSystem()
        {
            systems.Add(this);
        }

        public bool loop
        {
            get { return m_Looping; }
            set { m_Looping = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float duration
        {
            get { return m_Duration; }
            private set { m_Duration = value; }
        }

        public float startLifetime
        {
            get { return m_StartLifetime; }
            set { m_StartLifetime = value; }
        }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        /// <summary>
        /// While looping, this keeps counting past duration, unlike Unity, where time wraps back to
        /// zero each loop. It also has no setter, while Unity's time can be set.
        /// </summary>
        public float time
        {
            get { return playTime; }
        }

        public bool isPlaying
        {
            get { return playing && !paused; }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        public bool isStopped
        {
            get { return !playing && !paused && !HasParticles; }
        }

        bool HasParticles
        {
            get { return playTime < lingerUntil; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (ps.paused)
                {
                    ps.paused = false;
                    continue;
                }
                if (ps.playing) continue;
                ps.playing = true;
                ps.playTime = 0f;
                ps.lingerUntil = -1f;
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (ps.playing || ps.HasParticles) ps.paused = true;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                // The particles are modelled as one deadline, the stop time plus startLifetime,
                // rather than as separate particles, each with its own age, as in Unity.
                if (ps.playing) ps.lingerUntil = ps.playTime + ps.m_StartLifetime;
                ps.playing = false;
                ps.paused = false;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) ps.lingerUntil = -1f;
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (ps.playing || ps.HasParticles) return true;
            }
            return false;
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        static void Tick()
        {
            foreach (var ps in systems.ToArray())
            {
                if (ps.destroyed || ps.gameObject == null)
                {
                    systems.Remove(ps);
                    continue;
                }
                bool active = ps.gameObject.activeInHierarchy;
                if (!active)
                {
                    if (ps.wasActive)
                    {
                        ps.playing = false;
                        ps.paused = false;
                        ps.lingerUntil = -1f;
                    }
                    ps.wasActive = false;
                    continue;
                }
                if (!ps.wasActive)
                {
                    ps.wasActive = true;
                    if (ps.m_PlayOnAwake) ps.Play(false);
                    continue;
                }
                if (ps.paused || (!ps.playing && !ps.HasParticles)) continue;
                ps.playTime += Time.deltaTime;
                if (ps.playing && !ps.m_Looping && ps.playTime >= ps.m_Duration)
                {
                    ps.playing = false;
                    ps.lingerUntil = ps.m_Duration + ps.m_StartLifetime;
                }
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
