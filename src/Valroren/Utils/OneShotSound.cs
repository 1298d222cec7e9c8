/*
 * Plays the sound named by AudioKey on Start and stops it on destroy if it is still playing, tying
 * the sound's life to this object.
 */
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class OneShotSound : MonoBehaviour
    {
        public string AudioKey;

        TPAudioHandle handle;

        void Start()
        {
            handle = TPApp.Audio.PlaySound(AudioKey, true, -1);
        }

        void OnDestroy()
        {
            if (handle.IsPlaying())
            {
                handle.Stop();
            }
        }
    }
}
