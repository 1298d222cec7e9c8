/*
 * Three debug buttons for the Facebook connect reward: one logs out, one deletes the saved
 * first-login flag from PlayerPrefs and one shows the reward popup.
 */
using UnityEngine;
using Valroren.Social;
using Valroren.ScreenFlow;

public class QAFBConnectRewardTools : MonoBehaviour
{
    public void FBLogout()
    {
        FacebookManager.instance.Logout();
    }

    public void FBCleanFirstLogin()
    {
        PlayerPrefs.DeleteKey("firstFacebookLoginKey");
    }

    /// <summary>
    /// Shows the FacebookConnectReward popup.
    /// </summary>
    public void FBShowConnectRewardPopup()
    {
        FacebookScreenFlow.instance.ShowFacebookConnectRewardFeedbackPopup();
    }
}
