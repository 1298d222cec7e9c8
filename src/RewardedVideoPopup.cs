/*
 * Forwards accept and decline to caller-assigned callbacks; accepting with a callback set also
 * disables the canvas group so the popup takes no further clicks.
 */
using FendaDex;

public class RewardedVideoPopup : PopupBase
{
    public System.Action OnAccept;
    public System.Action OnDecline;

    public void Accept()
    {
        if(OnAccept != null)
        {
            _popupCanvasGroup.interactable = false;
            OnAccept();
        }
    }

    public void Decline()
    {
        if(OnDecline != null)
        {
            OnDecline();
        }
    }
}
