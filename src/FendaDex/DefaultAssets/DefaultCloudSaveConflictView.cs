/*
 * Drives a two-step cloud-save conflict flow. Picking local or remote hides the conflict popup and
 * opens the confirm popup wired to the matching Solver method. Back returns to the conflict popup,
 * and confirming runs the solver choice, then destroys this view.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using FendaDex.CloudSave;

namespace FendaDex.DefaultAssets
{
    public class DefaultCloudSaveConflictView : MonoBehaviour
    {
        [Required]
        public CloudSaveConflictManualSolver Solver;

        [Required]
        public DefaultCloudSaveResolveConflictPopup ConflictPopup;

        [Required]
        public DefaultCloudSaveConfirmConflictPopup ConfirmPopup;

        public void Show()
        {
            gameObject.SetActive(true);
            ConfirmPopup.Hide();
            ConflictPopup.Show();
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        public void SelectLocal()
        {
            SelectSave(Solver.SelectLocal, "Current");
        }

        public void SelectRemote()
        {
            SelectSave(Solver.SelectRemote, "Online");
        }

        public void Back()
        {
            ConfirmPopup.Hide();
            ConflictPopup.Show();
        }

        /// <summary>
        /// The label, "Current" or "Online", is substituted into the confirm text.
        /// </summary>
        private void SelectSave(UnityAction call, string save)
        {
            ConflictPopup.Hide();
            ConfirmPopup.Show(call, Close, save);
        }
    }
}
