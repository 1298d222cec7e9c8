/*
 * Popup that runs the base popup's Start and then tells the current parallel event manager to
 * start the event, so showing this popup begins the event.
 */
namespace Valroren.SpecialEvents
{
    using FendaDex;    

    public class ParallelProgressionEventStartPopup : PopupBase
    {
        #region Init Methods

        private void StartEvent()
        {
            TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.StartEvent();
        }
        // Use this for initialization
        new private void Start()
        {
            base.Start();
            StartEvent();
        }
        #endregion
    }
}
