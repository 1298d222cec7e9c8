/*
 * Contract for playing sounds. Custom configs are added and removed, and sounds start from a
 * config entry, a name or an existing handle, either in 2D or at a world position. They are then
 * paused, resumed or stopped by handle, or for every instance by name. The contract also sets
 * mixer values, moves to mixer snapshots and prewarms.
 */
using UnityEngine;

namespace FendaDex.InteractionAndInterface
{
    public interface IAudioManager
    {
        void AddCustomConfig(TPAudioConfig config);

        void RemoveCustomConfig(TPAudioConfig config);

        void RemoveAudioConfigEntry(string soundName);

        void RemoveAllConfigs();

        TPAudioHandle PlaySound(TPAudioConfigEntry audioConfig, bool additively = true, int variation = -1);

        TPAudioHandle PlaySound(string name, bool additively = true, int variation = -1);

        TPAudioHandle PlaySound(TPAudioHandle handle, bool additively = true, int variation = -1);

        TPAudioHandle Play3DSound(TPAudioConfigEntry audioConfig, Vector3 position, bool additively = true, int variation = -1);

        TPAudioHandle Play3DSound(string name, Vector3 position, bool additively = true, int variation = -1);

        void ResumeSound(TPAudioHandle handle);

        void PauseSound(TPAudioHandle handle);

        void StopSound(TPAudioHandle handle);

        void ResumeAllSounds(string name);

        void PauseAllSounds(string name);

        void StopAllSounds(string name);

        bool IsSoundPlaying(string key);

        void SetMixerFloat(string key, float value);

        void TransitionToSnapshot(string snapshotName, float time);

        void Prewarm(int amount);
    }
}
