using Fungus;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// This command stops a specific sound in our TPAudio system. The search for a sound is based in the name given to it
    /// </summary>
    [CommandInfo("TPAudio",
                 "TPStopAllSounds",
                 "Stop All Sounds")]
    [AddComponentMenu("")]
    public class TPStopAllSounds : Command
    {
        public string SoundToStop;
        private readonly string defaultDescription = "Stop sound using TPAudio";

        void ExitOnAnimationFinished()
        {
            Continue();
        }

        void OnAnimationFinished()
        {
        }

        public override void OnEnter()
        {
            // SoundToStop is passed to StopAllSounds, and TPApp.Audio decides how it is used. The
            // command continues immediately.
            FendaDex.TPApp.Audio.StopAllSounds(SoundToStop);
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
            // Red button colour, so it stands apart from the green TPPlaySound command.
            return new Color32(200, 20, 50, 255);
        }
    }
}
