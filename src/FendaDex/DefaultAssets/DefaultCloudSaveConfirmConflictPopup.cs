/*
 * Confirmation dialog shown before a cloud-save choice is applied. Show fills ConfirmDescription
 * with the chosen save's name and rewires ConfirmButton to the supplied actions.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FendaDex.DefaultAssets
{
    public class DefaultCloudSaveConfirmConflictPopup : MonoBehaviour
    {
        [ResizableTextArea]
        public string ConfirmDescription;

        [Required]
        public Button ConfirmButton;
        [Required]
        public Text ConfirmDescriptionText;

        public void Show(UnityAction restoreAction, UnityAction closeAction, string saveName)
        {
            gameObject.SetActive(true);
            ConfirmDescriptionText.text = string.Format(ConfirmDescription, saveName);

            // Listeners from an earlier Show are cleared first. On each click the restore action
            // then runs before the close action.
            ConfirmButton.onClick.RemoveAllListeners();
            ConfirmButton.onClick.AddListener(restoreAction);
            ConfirmButton.onClick.AddListener(closeAction);
        }

        public void Hide()
        {
            gameObject.SetActive(false);   
        }
    }
}
