/*
 * Fungus command that spawns a new-chapter effect from Resources under the active say dialog's
 * canvas and shows it. With waitUntilFinished the block resumes only when the effect reports its
 * animation finished; otherwise it resumes right away. Either way, the effect is hidden and drops
 * its hide handler when the animation ends.
 */
using Fungus;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Show a new chapter notification. Adding this to a dialog means that the dialog will automatically
    /// receive the animation, whether the dialog is loaded from the fungus dialog or the DialogManager
    /// </summary>
    [CommandInfo("Narrative",
                 "NewChapter",
                 "Show new chapter vignette")]
    [AddComponentMenu("")]
    public class NewChapter : Command
    {
        public NewDayFXController _newChapterEffect;
        public bool waitUntilFinished = true;

        private readonly string defaultDescription = "Show new chapter animation";

        private void ExitOnAnimationFinished()
        {
            Continue();
        }

        private void OnAnimationFinished()
        {
            _newChapterEffect.gameObject.SetActive(false);
            _newChapterEffect.OnAnimationFinished -= OnAnimationFinished;
        }

        public override void OnEnter()
        {
            // GetActiveController instantiates the prefab, and the prefab's Awake deactivates it,
            // hence the SetActive(true) below.
            _newChapterEffect = NewDayFXController.GetActiveController("Prefabs/CityBuilding/NewChapterEffect", SayDialog.GetSayDialog().DialogCanvas);

            if (_newChapterEffect == null)
            {
                // Cleared so that OnExit does not try to unsubscribe from a null effect.
                waitUntilFinished = false;
                Continue();
                UnityEngine.Debug.Log("NewChapter: _newChapterEffect is null!");
                return;
            }
            _newChapterEffect.gameObject.SetActive(true);

            _newChapterEffect.OnAnimationFinished += OnAnimationFinished;

            if (waitUntilFinished)
            {
                _newChapterEffect.OnAnimationFinished += ExitOnAnimationFinished;
            }
            else
            {
                Continue();
            }
        }

        /// <summary>
        /// Removes only the continue handler; the hide handler unsubscribes itself when the
        /// animation ends.
        /// </summary>
        public override void OnExit()
        {
            if (waitUntilFinished)
            {
                _newChapterEffect.OnAnimationFinished -= ExitOnAnimationFinished;
            }
        }

        public override string GetSummary()
        {
            return defaultDescription;
        }

        public override UnityEngine.Color GetButtonColor()
        {
            return new UnityEngine.Color32(184, 210, 235, 255);
        }
    }
}
