using Fungus;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// This command plays a specific sound in our TPAudio system. The search for a sound is based in the name given to it
    /// </summary>
    [CommandInfo("TPAudio",
                 "TPPlaySound",
                 "Play Sound")]
    [AddComponentMenu("")]
    public class TPPlaySound : Command
    {
        /// <summary>
        /// Must match a sound name known to TPApp.Audio, because the sound is looked up by this
        /// name.
        /// </summary>
        public string SoundToPlay;
        private readonly string defaultDescription = "Play sound using TPAudio";

        void ExitOnAnimationFinished()
        {
            Continue();
        }

        void OnAnimationFinished()
        {
        }

        public override void OnEnter()
        {
            // The command does not wait for the sound and continues straight away.
            FendaDex.TPApp.Audio.PlaySound(SoundToPlay);
            Continue();
        }

        public override void OnExit()
        {
            
        }

        public override string GetSummary()
        {
            return defaultDescription;
        }

        public override Color GetButtonColor()
        {
            return new Color32(100, 150, 12, 255);
        }
    }
}
