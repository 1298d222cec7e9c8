/*
 * Popup whose Retry raises OnRetry when a handler is assigned, and otherwise does nothing.
 */
using System;
using FendaDex;

namespace Valroren.CityBuilding
{
    public class DLCConnectionErrorPopup : PopupBase
    {
        public Action OnRetry;

        public void Retry()
        {
            if (OnRetry != null)
            {
                OnRetry();
            }
        }
    }
}
