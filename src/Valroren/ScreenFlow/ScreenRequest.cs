/*
 * Carries one scheduled screen request: the id to show and the two callbacks handed on when the
 * screen is finally shown.
 */
using FendaDex;

namespace Valroren.ScreenFlow
{
    /// <summary>
    /// Represents a request to show a new screen.
    /// </summary>
    public class ScreenRequest
    {
        public ScreenRequest(string screenId, System.Action onBeginShow, System.Action<TPScreenBase> requestCallback)
        {
            ScreenId = screenId;
            OnBeginShow = onBeginShow;
            RequestCallback = requestCallback;
        }

        public string ScreenId { get; private set; }
        public System.Action OnBeginShow{ get; private set; }
        /// <summary>
        /// Called with whatever ShowPopup returned for the id, which is null when no config exists
        /// for it.
        /// </summary>
        public System.Action<TPScreenBase> RequestCallback { get; private set; }
    }
}
