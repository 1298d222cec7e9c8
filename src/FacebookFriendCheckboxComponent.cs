/*
 * One checkbox row of the ask-lives popup, showing a friend's name and picture and reporting
 * toggle changes to the popup. A row starts checked in Start, and the popup reads it through
 * IsFriendSelected and GetFriend. SelectFriend sets the toggle under a lock, so changes driven by
 * the popup do not call back into SelectAllFriends.
 */
using System.Runtime.CompilerServices;
using CityBuilding;
using FendaDex;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.UI;

public class FacebookFriendCheckboxComponent : MonoBehaviour
{
    public Image friendImage;
    public Text friendName;
    public Toggle friendToggle;
    public string defaultSFX = "sfx_interface_generic_button";

    TPSocialUser _friend;
    FacebookAskLivesPopup _facebookAskLivesPopup;
    bool _singleCellToggleLocked = false;

    /// <summary>
    /// Changes made by the player play the sound and let the popup recompute its select-all toggle;
    /// changes made under the lock skip that. The ask button is refreshed either way.
    /// </summary>
    public void ToggleSelectFriend(bool isSelected)
    {
        if (_facebookAskLivesPopup != null && !_singleCellToggleLocked)
        {
            TPApp.Audio.PlaySound(defaultSFX, true);

            _facebookAskLivesPopup.SelectAllFriends(isSelected);
        }

        _facebookAskLivesPopup.UpdateAskButton();
    }

    public void SetFacebookAskLivesPopup(FacebookAskLivesPopup popup)
    {
        _facebookAskLivesPopup = popup;
    }

    public void SelectFriend(bool select)
    {
        _singleCellToggleLocked = true;

        friendToggle.isOn = select;

        _singleCellToggleLocked = false;
    }

    public bool IsFriendSelected()
    {
        return friendToggle.isOn;
    }

    public TPSocialUser GetFriend()
    {
        return _friend;
    }

    public void SetFriendData(TPSocialUser user)
    {
        //get friend data
        _friend = user;

        //set image and name to the prefab
        friendName.text = user.Name;
        _friend.FetchPictureTexture(InsertFriendImage);
    }

    /// <summary>
    /// Alpha is forced to 1 once a picture arrives, so the image shows at full opacity; a null
    /// picture leaves the image unchanged.
    /// </summary>
    void InsertFriendImage(Sprite friendPicture)
    {
        if (friendPicture != null)
        {
            friendImage.sprite = friendPicture;

            var newColor = friendImage.color;
            newColor.a = 1f;
            friendImage.color = newColor;
        }
    }

    void Start()
    {
        friendToggle.isOn = true;
    }
}
