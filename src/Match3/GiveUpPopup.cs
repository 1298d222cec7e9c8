/*
 * Asks whether to keep playing or give up. Each handler records the choice in gaveUp and then
 * invokes its optional callback.
 */
using FendaDex;
using UnityEngine;

namespace Match3
{
    public class GiveUpPopup : PopupBase
    {
        [Header("GiveUp Popups")]
        public System.Action OnContinue;
        public System.Action OnGiveUp;
        public bool gaveUp = false;

        public void Continue()
        {
            gaveUp = false;
            if (OnContinue != null)
                OnContinue();
        }

        public void GiveUp()
        {
            gaveUp = true;
            if (OnGiveUp != null)
                OnGiveUp();
        }
    }
}
