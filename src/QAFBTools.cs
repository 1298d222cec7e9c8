/*
 * Debug actions for Facebook features, each a thin call into FacebookManager, FacebookScreenFlow,
 * PlayerStatus or the social layer. Besides logout and the first-login flag, it clears the record
 * of friends already asked for lives, deletes cached social requests of one type at a time, and
 * reloads the friends and lives requests.
 */
using System;
using UnityEngine;
using Match3;
using FendaDex.Social;
using FendaDex;
using Valroren.Social;
using Valroren.ScreenFlow;

public class QAFBTools : MonoBehaviour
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

    /// <summary>
    /// Clears the local player prefs where control the already asked friends on invites of help request
    /// </summary>
    public void FBCleanAskLivesFriends()
    {
        // The stored list is emptied before the controller reloads its cached friends, so the
        // reload reads the cleared value.
        PlayerStatus.SetFacebookAskedForLivesFriends(String.Empty);

        FacebookManager.instance.fbLivesController.ReloadFriendsCachedList();
    }

    public void FBCleanSendLivesRequests()
    {
        var cachedRequests = TPApp.Social.CachedRequests;

        // Does nothing when no requests are cached or no ASKFOR entry exists. Otherwise each
        // cached ASKFOR request is deleted one by one.
        if (cachedRequests != null && cachedRequests[TPSocialRequest.RequestType.ASKFOR] != null)
        {
            foreach (var req in cachedRequests[TPSocialRequest.RequestType.ASKFOR])
            {
                TPApp.Social.DeleteRequest
                (
                    req,
                    success =>
                    {
                        // The foreach variable is new on each iteration, so each callback logs the
                        // request it deleted even if the results arrive after the loop ends.
                        if (!success)
                        {
                            FenleLix.LogError("Error deleting request " + req);
                        }
                        else
                        {
                            FenleLix.Log("Request " + req + " successfuly deleted!");
                        }
                    }
                );
            }
        }
    }

    public void FBCleanAskForLivesRequests()
    {
        var cachedRequests = TPApp.Social.CachedRequests;

        // Same pattern as above, applied to the SEND requests.
        if (cachedRequests != null && cachedRequests[TPSocialRequest.RequestType.SEND] != null)
        {
            foreach (var req in cachedRequests[TPSocialRequest.RequestType.SEND])
            {
                TPApp.Social.DeleteRequest
                (
                    req,
                    success =>
                    {
                        if (!success)
                        {
                            FenleLix.LogError("Error deleting request " + req);
                        }
                        else
                        {
                            FenleLix.Log("Request " + req + " successfuly deleted!");
                        }
                    }
                );
            }
        }
    }


    public void FBUpdateFriends()
    {
        FacebookManager.instance.fbLivesController.LoadAskForLivesAvailableFriends();
    }

    public void FBUpdateRequests()
    {
        FacebookManager.instance.fbLivesController.LoadLivesRequests();
    }
}
