/*
 * Caller-side token for one played sound. It holds the sound's name, its loop flag, a state kept
 * in step by the owning player, and optional pause, stop and resume callbacks. Its control methods
 * forward to the app-wide audio manager, which finds the player by looking up this handle. A null
 * config gives a handle named "Invalid handle" in the Stopped state.
 */
using System;

namespace FendaDex
{
	public class TPAudioHandle
	{
		public string Name { get; private set; }
		public bool IsLoop { get; private set; }
		public AudioState State = AudioState.Stopped;

		public Action OnPause;
		public Action OnStop;
		public Action OnResume;

		public TPAudioHandle(TPAudioConfigEntry config)
		{
			if (config == null)
			{
				Name = "Invalid handle";
				State = AudioState.Stopped;
			}
			else
			{
				Name = config.soundName;
				IsLoop = config.isLoop;
			}
		}

		public bool IsPlaying()
		{
			return State == AudioState.Playing;
		}

		public bool IsPaused()
		{
			return State == AudioState.Paused;
		}

		public bool IsStopped()
		{
			return State == AudioState.Stopped;
		}

		public void Resume()
		{
			TPApp.Audio.ResumeSound(this);
		}

		public void Pause()
		{
			TPApp.Audio.PauseSound(this);
		}

		public void Stop()
		{
			TPApp.Audio.StopSound(this);
		}
	}
}
