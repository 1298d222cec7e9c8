/*
 * Confirm-or-cancel popup whose handlers only invoke the optional OnConfirm and OnCancel
 * callbacks. Neither handler hides the popup itself.
 */
using FendaDex;
using UnityEngine;

namespace Match3
{
    public class QuitGamePopup : PopupBase
    {
        [Header("QuitGame Popup")]
        public System.Action OnConfirm;
        public System.Action OnCancel;

        public void Confirm()
        {
            if (OnConfirm != null)
                OnConfirm();
        }

        public void Cancel()
        {
            if (OnCancel != null)
                OnCancel();
        }
    }
}
