/*
 * Plays configured sounds through a pool of reusable player objects and keeps track of the
 * instances it starts. Initialize loads the single mixer, the sound and snapshot tables, and a
 * first set of stored players. Most other members read those tables, so Initialize must run first.
 * A play request is looked up by name and checked against the non-additive, simultaneous and
 * cooldown limits. A pooled player then gets its clip, pitch, volume and spatial blend before
 * starting. The handle is registered under its sound name and mapped to that player. When the
 * player stops, the handle is unregistered and the player goes back to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace FendaDex.InteractionAndInterface
{
	class TPAudio : IAudioManager, ITPAppComponent
	{
		private const string COULD_NOT_FIND_AUDIO_MIXER_ERROR = "TPAudio: Could not find the specified audio mixer group";
		private const string CONFIG_IS_NULL_ERROR = "TPAudio: config to be added is null";
		private const string NO_AUDIO_ENTRY_TO_BE_ADDED_ERROR = "TPAudio: there is no audio entry to be added.";
		private const string ALREADY_HAVE_THIS_CONFIG_LOG = "TPAudio already have this audio config: {0}";

		/// <summary>
		/// Used both as the pool's starting size and as the starting capacity of each per-sound
		/// handle list.
		/// </summary>
		private const int INITIAL_HANDLES_LIST_SIZE = 16;

		private bool currentMuteState = false;
		private TPObjectPool audioSources = null;
		private Dictionary<string, AudioMixerSnapshot> snapshots = null;
		private Dictionary<string, TPAudioConfigEntry> config = null;
		/// <summary>
		/// Maps each sound name to the handles now playing or paused for it; a handle leaves its
		/// list when its player stops.
		/// </summary>
		private Dictionary<string, List<TPAudioHandle>> activeHandles = null;
		/// <summary>
		/// Maps each registered handle to the player driving it; a handle missing here is reported
		/// as invalid and ignored.
		/// </summary>
		private Dictionary<TPAudioHandle, TPAudioPlayer> activePlayers = null;
		/// <summary>
		/// Maps each sound name to the Time.time, in seconds, at which it last started; only sounds
		/// with a positive cooldown get an entry.
		/// </summary>
		private Dictionary<string, float> activeCooldowns = null;
		private AudioMixer mixer = null;
		private const string MASTER_VOLUME_KEY = "Volume";

		private string className;

		private bool initialized = false;

		internal TPAudio()
		{
			audioSources = new TPObjectPool("TPAudio", INITIAL_HANDLES_LIST_SIZE);
			activeHandles = new Dictionary<string, List<TPAudioHandle>>();
			activePlayers = new Dictionary<TPAudioHandle, TPAudioPlayer>();
			activeCooldowns = new Dictionary<string, float>();
		}

		public void AddCustomConfig(TPAudioConfig config)
		{
			FenleLix.Assert(config != null, CONFIG_IS_NULL_ERROR);
			FenleLix.Assert(config.audioEntries != null, NO_AUDIO_ENTRY_TO_BE_ADDED_ERROR);

			if (config != null && config.audioEntries != null)
			{
				foreach (var audioEntry in config.audioEntries)
				{
					// Names already known are skipped and logged, so the first registration wins.
					// Each new entry's group is swapped for the group of the same name in this
					// manager's mixer, or null if none matches.
					if (!this.config.ContainsKey(audioEntry.soundName))
					{
						var audioGroup = audioEntry.audioGroup.name;
						audioEntry.audioGroup = FindAudioMixerGroup(audioGroup);

						this.config.Add(audioEntry.soundName, audioEntry);
					}
					else
					{
						FenleLix.Log(string.Format(ALREADY_HAVE_THIS_CONFIG_LOG, audioEntry.soundName));
					}
				}
			}
		}

		public void RemoveCustomConfig(TPAudioConfig config)
		{
			FenleLix.Assert(config != null, CONFIG_IS_NULL_ERROR);

			if (config != null && config.audioEntries != null)
			{
				foreach (var audioEntry in config.audioEntries)
				{
					RemoveAudioConfigEntry(audioEntry.soundName);
				}
			}
		}

		/// <summary>
		/// Stops every instance of the sound before dropping its entry.
		/// </summary>
		public void RemoveAudioConfigEntry(string soundName)
		{
			if (config.ContainsKey(soundName))
			{
				StopAllSounds(soundName);
				config.Remove(soundName);
			}
		}

		public void RemoveAllConfigs()
		{
			var keys = config.Keys;

			foreach (var key in keys)
			{
				StopAllSounds(key);
			}

			config.Clear();
		}

		/// <summary>
		/// When the limits refuse the request, the returned handle is named "Invalid handle" and is
		/// never registered, so later pause, resume or stop calls with it only log a warning.
		/// </summary>
		public TPAudioHandle PlaySound(TPAudioConfigEntry audioConfig, bool additively = true, int variation = -1)
		{
			if (!CanPlaySound(audioConfig, additively))
			{
				return new TPAudioHandle(null);
			}
			else
			{
				return CreateAndPlaySound(audioConfig, variation);
			}
		}

		public TPAudioHandle PlaySound(string name, bool additively = true, int variation = -1)
		{
			TPAudioConfigEntry audioConfig;
			bool configPresent = config.TryGetValue(name, out audioConfig);
			if (!configPresent)
			{
				FenleLix.LogError("TPAudio: invalid sound id " + name);
				return new TPAudioHandle(null);
			}
			else
			{
				return PlaySound(audioConfig, additively, variation);
			}
		}

		/// <summary>
		/// Plays the handle's sound again by name under a fresh handle; the given handle is not
		/// changed.
		/// </summary>
		public TPAudioHandle PlaySound(TPAudioHandle handle, bool additively = true, int variation = -1)
		{
			return PlaySound(handle.Name, additively, variation);
		}


		public TPAudioHandle Play3DSound(TPAudioConfigEntry audioConfig, Vector3 position, bool additively = true, int variation = -1)
		{
			if (!CanPlaySound(audioConfig, additively))
			{
				return new TPAudioHandle(null);
			}
			else
			{
				return CreateAndPlaySound(audioConfig, variation, true, position);
			}
		}

		public TPAudioHandle Play3DSound(string name, Vector3 position, bool additively = true, int variation = -1)
		{
			TPAudioConfigEntry audioConfig = null;
			bool configPresent = config.TryGetValue(name, out audioConfig);
			if (configPresent)
			{
				return Play3DSound(audioConfig, position, additively, variation);
			}
			else
			{
				FenleLix.LogError("TPAudio: invalid sound id " + name);
				return new TPAudioHandle(null);
			}
		}

		public void ResumeSound(TPAudioHandle handle)
		{
			var player = GetActiveAudioPlayer(handle);

			if (player == null)
			{
				return;
			}

			player.Resume();
		}

		public void PauseSound(TPAudioHandle handle)
		{
			var player = GetActiveAudioPlayer(handle);

			if (player == null)
			{
				return;
			}

			player.Pause();
		}

		public void StopSound(TPAudioHandle handle)
		{
			var player = GetActiveAudioPlayer(handle);

			if (player == null)
			{
				return;
			}

			// Stop already unregisters the handle through its OnStop callback; the second
			// DeactivateHandle call does no harm because it checks each map first.
			player.Stop();
			DeactivateHandle(handle);
		}

		public void ResumeAllSounds(string name)
		{
			if (!activeHandles.ContainsKey(name))
			{
				return;
			}

			var handles = activeHandles[name];

			foreach (var handle in handles)
			{
				ResumeSound(handle);
			}
		}

		public void PauseAllSounds(string name)
		{
			if (!activeHandles.ContainsKey(name))
			{
				return;
			}

			var handles = activeHandles[name];

			foreach (var handle in handles)
			{
				PauseSound(handle);
			}
		}

		public void StopAllSounds(string name)
		{
			if (!activeHandles.ContainsKey(name))
			{
				return;
			}

			var handles = activeHandles[name];

			// Walks backwards because each Stop fires the handle's OnStop, which removes that
			// handle from this same list.
			for (int i = handles.Count - 1; i >= 0; --i)
			{
				var handle = handles[i];

				var player = GetActiveAudioPlayer(handle);
				FenleLix.Assert(player != null, "TPAudio: Active handle has not an associated player!");

				player.Stop();
			}

			handles.Clear();
		}

		/// <summary>
		/// Paused sounds count as playing, since pausing keeps the handle registered.
		/// </summary>
		public bool IsSoundPlaying(string key)
		{
			List<TPAudioHandle> soundHandles;
			if (!activeHandles.TryGetValue(key, out soundHandles))
				return false;

			return soundHandles.Count > 0;
		}

		public void SetMixerFloat(string key, float value)
		{
			mixer.SetFloat(key, value);
		}

		public void TransitionToSnapshot(string snapshotName, float time)
		{
			FindAndTransitionToSnapshot(snapshotName, time);
		}

		/// <summary>
		/// Adds stored players until the pool holds amount instances; a pool that is already that
		/// large is left alone.
		/// </summary>
		public void Prewarm(int amount)
		{
			var pool = audioSources;

			if (pool.Count() >= amount)
			{
				return;
			}

			while (pool.Count() < amount)
			{
				CreatePoolablePlayer(true);
			}
		}

		private void FindAndTransitionToSnapshot(string snapshotName, float time)
		{
			// An unknown snapshot name is ignored without logging.
			if (snapshots.ContainsKey(snapshotName))
			{
				snapshots[snapshotName].TransitionTo(time);
			}
		}

		/// <summary>
		/// Also creates the sound's empty handle list on first use. Non-additive requests are
		/// refused while any instance is active. Additive ones are refused once the active count is
		/// above simultaneous, or while the cooldown has not elapsed; the cooldown is in
		/// milliseconds. Example: cooldown 200, last start at 10.0 s and now 10.15 s gives a delta
		/// of 150, so the request is refused.
		/// </summary>
		private bool CanPlaySound(TPAudioConfigEntry audioConfig, bool additively)
		{
			if (!activeHandles.ContainsKey(audioConfig.soundName))
			{
				activeHandles[audioConfig.soundName] = new List<TPAudioHandle>(INITIAL_HANDLES_LIST_SIZE);
			}

			if (!additively)
			{
				if (activeHandles[audioConfig.soundName].Count > 0)
				{
					return false;
				}
			}
			else
			{
				if (activeHandles[audioConfig.soundName].Count > audioConfig.simultaneous)
				{
					return false;
				}

				if (audioConfig.cooldown > 0 && activeCooldowns.ContainsKey(audioConfig.soundName))
				{
					var delta = (Time.time - activeCooldowns[audioConfig.soundName]) * 1000;
					if (delta < audioConfig.cooldown)
					{
						return false;
					}
				}
			}

			return true;
		}

		private TPAudioHandle CreateAndPlaySound(TPAudioConfigEntry audioConfig, int variation, bool is3DSound = false, Vector3 position = new Vector3())
		{
			if (audioConfig == null)
			{
				FenleLix.LogError(string.Format("[{0}]: Invalid config", className));
				return new TPAudioHandle(null);
			}

			TPAudioHandle handle = new TPAudioHandle(audioConfig);
			handle.State = AudioState.Playing;
			// Unregisters the handle whenever its player stops, whether by a call or because the
			// clip ended.
			handle.OnStop += delegate { DeactivateHandle(handle); };

			var player = GetAudioPlayer();

			// configure the audio source
			var audioSource = player.AudioSource;
			player.SetAudioHandle(handle);

			FenleLix.Assert(variation >= -1, string.Format("[{0}]: Invalid variation range", className));
			FenleLix.Assert(variation < audioConfig.audioClips.Count, string.Format("[{0}]: Variation out of range", className));
			// Variation -1 picks a random clip; the integer Random.Range excludes its upper bound,
			// so the index stays inside the list.
			var clipIndex = variation != -1 ? variation : UnityEngine.Random.Range(0, audioConfig.audioClips.Count);

			audioSource.clip = audioConfig.audioClips[clipIndex];
			audioSource.loop = audioConfig.isLoop;
			audioSource.outputAudioMixerGroup = audioConfig.audioGroup;

			// set up the pitch randomness
			var pitchMin = audioConfig.Pitch.Min;
			var pitchMax = audioConfig.Pitch.Max;
			FenleLix.Assert(pitchMin <= pitchMax, "Assertion Failed!");
			// A range no wider than 0.01 counts as fixed and uses Max; for example, 0.995 to 1.0
			// always gives a pitch of 1.0. Volume below follows the same rule.
			audioSource.pitch = (pitchMax - pitchMin) > 0.01f ? UnityEngine.Random.Range(pitchMin, pitchMax) : pitchMax;

			// set up the volume randomness
			var volumeMin = audioConfig.Volume.Min;
			var volumeMax = audioConfig.Volume.Max;
			FenleLix.Assert(volumeMin <= volumeMax, "Assertion Failed!");
			audioSource.volume = (volumeMax - volumeMin) > 0.01f ? UnityEngine.Random.Range(volumeMin, volumeMax) : volumeMax;

			if (is3DSound)
			{
				audioSource.spatialBlend = 1;
				audioSource.transform.position = position;
			}
			else
			{
				// Set explicitly because a pooled player may still carry the full 3D blend from an
				// earlier play.
				audioSource.spatialBlend = 0;
			}

			audioSource.Play();

			// set/update cooldown
			if (config.ContainsKey(handle.Name) && config[handle.Name].cooldown > 0)
			{
				if (activeCooldowns.ContainsKey(handle.Name))
				{
					activeCooldowns[handle.Name] = Time.time;
				}
				else
				{
					activeCooldowns.Add(handle.Name, Time.time);
				}
			}

			RegisterHandle(handle, player);

			return handle;
		}

		private void StoreAudioPlayer(TPAudioPlayer obj)
		{
			var poolableObj = obj.GetComponent<PoolableObject>();

			FenleLix.Assert(poolableObj != null, string.Format("[{0}]: Null poolable", className));

			audioSources.StoreInstance(poolableObj);
		}

		private TPAudioPlayer GetAudioPlayer()
		{
			var poolableObject = audioSources.GetInstance();
			TPAudioPlayer player;

			if (poolableObject == null)
			{
				player = CreatePoolablePlayer();
			}
			else
			{
				player = poolableObject.GetComponent<TPAudioPlayer>();

				// A pooled instance still mapped to a handle is not handed out again; the error is
				// logged and a fresh player is made instead.
				if (activePlayers.ContainsValue(player))
				{
					FenleLix.LogError(string.Format("[{0}]: Player is already active!", className));
					player = CreatePoolablePlayer();
				}
			}

			return player;
		}

		/// <summary>
		/// With createAndStore true, the new player goes straight into the pool and null is
		/// returned; otherwise it is handed back for immediate use. Its stop event returns it to
		/// the pool.
		/// </summary>
		private TPAudioPlayer CreatePoolablePlayer(bool createAndStore = false)
		{
			GameObject obj = new GameObject("TPAudioPlayer");
			TPApp.InstanceManager.DontDestroyOnLoad(obj);
			PoolableObject poolableObj = obj.AddComponent<PoolableObject>();
			poolableObj.hash = GetHashCode();
			TPAudioPlayer player = obj.AddComponent<TPAudioPlayer>();
			player.Init();
			player.OnSoundStop += delegate { StoreAudioPlayer(player); };

			audioSources.AddInstance(poolableObj, createAndStore);

			return createAndStore ? null : player;
		}

		private TPAudioPlayer GetActiveAudioPlayer(TPAudioHandle handle)
		{
			if (activePlayers.ContainsKey(handle))
			{
				return activePlayers[handle];
			}
			else
			{
				FenleLix.LogWarning(string.Format("[{0}]: Invalid handle!", className));
				return null;
			}
		}

		private void RegisterHandle(TPAudioHandle handle, TPAudioPlayer player)
		{
			if (!activeHandles.ContainsKey(handle.Name))
			{
				activeHandles[handle.Name] = new List<TPAudioHandle>();
			}

			activeHandles[handle.Name].Add(handle);

			activePlayers.Add(handle, player);
		}

		private void DeactivateHandle(TPAudioHandle handle)
		{
			if (activeHandles.ContainsKey(handle.Name))
			{
				var handlesList = activeHandles[handle.Name];
				handlesList.Remove(handle);
			}

			if (activePlayers.ContainsKey(handle))
			{
				activePlayers.Remove(handle);
			}
		}

		private AudioMixerGroup FindAudioMixerGroup(string audioGroupName)
		{
			// FindMatchingGroups can return several groups for a name, so only an exact name match
			// is accepted.
			AudioMixerGroup[] groups = mixer.FindMatchingGroups(audioGroupName);
			foreach (var group in groups)
			{
				if (group.name == audioGroupName)
				{
					return group;
				}
			}

			FenleLix.LogError(COULD_NOT_FIND_AUDIO_MIXER_ERROR);
			return null;
		}

		/// <summary>
		/// Unlike AddCustomConfig, a later entry with a repeated name replaces the earlier one
		/// here. One stored player is created per distinct group name, so entries in SFX, SFX and
		/// Music give two players.
		/// </summary>
		private void LoadConfig()
		{
			config = new Dictionary<string, TPAudioConfigEntry>();

			TPAudioConfig[] configs = Resources.LoadAll<TPAudioConfig>("TPAudio");

			HashSet<string> audioGroups = new HashSet<string>();

			foreach (var auxConfig in configs)
			{
				foreach (var entry in auxConfig.audioEntries)
				{
					config[entry.soundName] = entry;
					audioGroups.Add(entry.audioGroup.name);
				}
			}

			TPAudioSnapshotConfig[] snapshotConfigs = Resources.LoadAll<TPAudioSnapshotConfig>("TPAudio");

			snapshots = new Dictionary<string, AudioMixerSnapshot>();

			foreach (var snapshotConfig in snapshotConfigs)
			{
				foreach (var snapshotEntry in snapshotConfig.snapshotEntries)
				{
					snapshots[snapshotEntry.name] = snapshotEntry;
				}
			}

			for (int i = 0; i < audioGroups.Count; ++i)
			{
				CreatePoolablePlayer(true);
			}
		}

		private void LoadMixer()
		{
			AudioMixer[] mixers = Resources.LoadAll<AudioMixer>("TPAudio");
			FenleLix.Assert(mixers.Length > 0, string.Format("[{0}]: Could not find a mixer on Resources/TPAudio/Mixer", className));
			FenleLix.Assert(mixers.Length == 1, string.Format("[{0}]: More than one mixer on TPAudio folder", className));

			mixer = mixers[0];
		}

		public void Initialize()
		{
			className = GetType().Name;

			LoadMixer();

			LoadConfig();

			// Mixer updates follow unscaled time, so snapshot transitions keep running when
			// Time.timeScale is 0.
			mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;

			initialized = true;
		}

		public void Shutdown()
		{
			ClearAudioSources();
			ClearAudioHandles();
			ClearAudioPlayers();
			ClearActiveCooldowns();
			ClearAudioConfigs();

			initialized = false;
		}

		public void NotifyAppPause()
		{

		}

		public void NotifyAppResume()
		{

		}

		public void NotifyGotFocus()
		{

		}

		public void NotifyLostFocus()
		{

		}

		public void ForcePersist()
		{

		}

		public bool Initialized()
		{
			return initialized;
		}

		private void ClearAudioSources()
		{
			audioSources.Clear();
		}

		private void ClearAudioHandles()
		{
			foreach (var key in activeHandles.Keys)
			{
				var handlesQueue = activeHandles[key];

				// Iterates a copy so that the loop is not affected if stopping a handle removes it
				// from this list.
				foreach (var handle in handlesQueue.ToArray())
				{
					handle.Stop();
				}

				handlesQueue.Clear();
			}

			activeHandles.Clear();
		}

		private void ClearAudioPlayers()
		{
			foreach (var key in activePlayers.Keys)
			{
				activePlayers[key].Stop();
			}

			activePlayers.Clear();
		}

		private void ClearActiveCooldowns()
		{
			activeCooldowns.Clear();
		}

		private void ClearAudioConfigs()
		{
			config.Clear();
			snapshots.Clear();
		}
	}
}
