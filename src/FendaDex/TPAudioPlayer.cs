/*
 * Pooled component that drives one AudioSource for its current handle. Resume, Pause and Stop
 * change the source, copy the new state onto the handle through the State setter, then fire the
 * handle's callback before the player's own. Update notices when a sound marked playing has
 * finished on its source and calls Stop. Stop callbacks therefore also run for sounds that end on
 * their own.
 */
using System;
using UnityEngine;

namespace FendaDex
{
	[RequireComponent(typeof(AudioSource))]
	public class TPAudioPlayer : MonoBehaviour
	{
		public AudioSource AudioSource;

		private TPAudioHandle handle;
		private AudioState state;

		public Action OnSoundPause;
		public Action OnSoundResume;
		public Action OnSoundStop;

		public AudioState State
		{
			get { return state; }
			private set
			{
				state = value;
				handle.State = value;
			}
		}

		/// <summary>
		/// Must be called before any state change, because the State setter writes through to the
		/// handle.
		/// </summary>
		public void SetAudioHandle(TPAudioHandle handle)
		{
			this.handle = handle;
			this.State = handle.State;
		}

		public void Resume()
		{
			AudioSource.Play();
			State = AudioState.Playing;

			TriggerOnResume();
		}

		public void Pause()
		{
			AudioSource.Pause();
			State = AudioState.Paused;

			TriggerOnPause();
		}

		public void Stop()
		{
			AudioSource.Stop();
			State = AudioState.Stopped;

			TriggerOnStop();
		}

		private void TriggerOnPause()
		{
			if (handle.OnPause != null)
			{
				handle.OnPause();
			}

			if (OnSoundPause != null)
			{
				OnSoundPause();
			}
		}

		private void TriggerOnResume()
		{
			if (handle.OnResume != null)
			{
				handle.OnResume();
			}

			if (OnSoundResume != null)
			{
				OnSoundResume();
			}
		}

		private void TriggerOnStop()
		{
			if (handle.OnStop != null)
			{
				handle.OnStop();
			}

			if (OnSoundStop != null)
			{
				OnSoundStop();
			}
		}

		public void Init()
		{
			AudioSource = GetComponent<AudioSource>();
		}

		private void Awake()
		{
			Init();
		}

		private void Update()
		{
			// If it finished playing a one shot sound, stop this player to return to the pool
			if (State.Equals(AudioState.Playing) && !AudioSource.isPlaying)
			{
				Stop();
			}
		}
	}
}
