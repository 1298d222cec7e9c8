/*
 * Starts an audio transition to the snapshot named SnapshotName, lasting TimeToSnapshotTransition.
 * It then continues the flowchart at once, without waiting for the transition to finish.
 */
using DG.Tweening;
using Fungus;
using FendaDex;
using UnityEngine;

namespace Fungus
{
    [CommandInfo("TPAudio",
                     "ChangeSnapshot",
                     "Change Snapshot")]
    [AddComponentMenu("")]
    public class ChangeSnapshot : Command
    {
        public string SnapshotName;
        /// <summary>
        /// Duration passed unchanged to TransitionToSnapshot, in whatever unit that call expects.
        /// </summary>
        public float TimeToSnapshotTransition;
        readonly string defaultDescription = "Change Snapshot to another one";

        private void ExitOnAnimationFinished()
        {
            Continue();
        }

        void OnAnimationFinished()
        {
        }

        public override void OnEnter()
        {
            TPApp.Audio.TransitionToSnapshot(SnapshotName, TimeToSnapshotTransition);

            // Continue is called right after the transition starts, so the next command overlaps
            // the fade.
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
            return new Color32(200, 150, 200, 255);
        }
    }
}
