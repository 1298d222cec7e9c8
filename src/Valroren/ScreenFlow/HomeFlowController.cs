/*
 * A lazily created singleton that opens the quit popup through ScreenManager and wires its
 * buttons, and hands the Facebook not-connected popup to FacebookScreenFlow.
 */
using Match3;
using FendaDex;
using UnityEngine;

namespace Valroren.ScreenFlow
{
    public class HomeFlowController : MonoBehaviour
    {
        private static HomeFlowController _instance;

        public const string QUIT_GAME_POPUP_ID = "quitGamePopup";

        public static HomeFlowController instance
        {
            get
            {
                // Whenever _instance is null, a new GameObject carrying this component is created
                // and stored.
                if (_instance == null)
                {
                    GameObject obj = new GameObject("HomeFlowController");
                    _instance = obj.AddComponent<HomeFlowController>();
                    FenleLix.Assert(_instance != null, "HomeFlowController: is null!");
                }
                return _instance;
            }
        }

        public QuitGamePopup ShowQuitGamePopup()
        {
            var popup = ScreenManager.instance.ShowPopup<QuitGamePopup>(QUIT_GAME_POPUP_ID);
            FenleLix.Assert(popup != null, "HomeFlowController: Quit Game popup is null!");
            // Confirm quits the app and cancel hides the popup; each call adds these handlers
            // again.
            popup.OnConfirm += AppManager.instance.QuitApp;
            popup.OnCancel += popup.HidePopUp;
            return popup;
        }

        public TPScreenBase ShowNotConnectedFacebookPopup()
        {
            return FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup();
        }
    }
}
