/*
 * One row of the lives inbox: it shows the sender's picture and a layout chosen by the request
 * type, and forwards its accept button to the owning FacebookLivesInboxPopup. InitRequest must run
 * first, because it stores the request and popup that SetupComponent and AcceptLifeRequest read.
 * The picture arrives through a callback and is applied in SetFriendImage.
 */
using CityBuilding;
using Valroren.Social;
using FendaDex;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.UI;

namespace CityBuilding
{
    public class FacebookLivesRequestComponent : MonoBehaviour
    {
        public Image  friendImage;
        public Image requestIcon;
        public I2.Loc.Localize requestTitleLocalize;
        public I2.Loc.Localize requesteDescriptionLocalize;
        public I2.Loc.Localize requestionBtLocalize;

        public Sprite sendLivesIcon;
        public Sprite acceptLivesIcon;
        public Button requestButton;

        public TPSocialRequest requestData
        {
            get { return _requestData; }
        }

        /// <summary>
        /// Locks the popup, then hands this row's request to AcceptRequest, which wraps it in a
        /// one-item list. The popup removes this row once the controller reports its id as solved.
        /// </summary>
        public void AcceptLifeRequest()
        {
            FacebookManager.instance.SetDidDoneActivityInScreen();

            _inboxPopup.SetInteractable(false);

            //one message
            _inboxPopup.AcceptRequest(_requestData);
        }

        /// <summary>
        /// Both arguments are required; null values fail the assertions before SetupComponent reads
        /// them.
        /// </summary>
        public void InitRequest(TPSocialRequest request, FacebookLivesInboxPopup inboxPopup)
        {
            _requestData = request;
            FenleLix.Assert(_requestData != null, "FacebookLivesRequestComponent: invalid (null) request data!");

            _inboxPopup = inboxPopup;
            FenleLix.Assert(_inboxPopup != null, "FacebookLivesRequestComponent: invalid (null) inbox popup!");

            SetupComponent();
        }

        TPSocialRequest _requestData;
        FacebookLivesInboxPopup _inboxPopup;

        /// <summary>
        /// The picture fetch starts before the text is set; SetFriendImage applies the result
        /// whenever the callback fires.
        /// </summary>
        void SetupComponent()
        {
            //set the image for the picture
            _requestData.from.FetchPictureTexture(SetFriendImage);

            //set the text and icon
            switch (_requestData.requestType)
            {
                // ASKFOR rows offer to send lives and SEND rows offer to accept received lives;
                // each case sets the icon and all three localization terms.
                case TPSocialRequest.RequestType.ASKFOR:
                    requestIcon.sprite = sendLivesIcon;
                    requestTitleLocalize.SetTerm("facebook_inbox_send_lives_title");
                    requesteDescriptionLocalize.SetTerm("facebook_inbox_send_lives_description");
                    requestionBtLocalize.SetTerm("facebook_inbox_send_lives_bt");
                    break;

                case TPSocialRequest.RequestType.SEND:
                    requestIcon.sprite = acceptLivesIcon;
                    requestTitleLocalize.SetTerm("facebook_inbox_accept_lives_title");
                    requesteDescriptionLocalize.SetTerm("facebook_inbox_accept_lives_description");
                    requestionBtLocalize.SetTerm("facebook_inbox_accept_lives_bt");
                    break;

                // Other types keep the prefab's icon and terms, and an error is logged.
                default:
                    FenleLix.LogError("FacebookLivesRequestComponent: not expected layout! Type: " + _requestData.requestType);
                    break;
            }

            //set the correct parameter for the localization
            I2.Loc.LocalizationParamsManager manager = requesteDescriptionLocalize.GetComponent<I2.Loc.LocalizationParamsManager>();
            // The sender's name is passed as the "player" parameter only when the description
            // object has a LocalizationParamsManager; without one the parameter is left unset.
            if (manager != null)
            {
                manager.SetParameterValue("player", _requestData.from.Name, true);
            }
        }

        /// <summary>
        /// A null sprite keeps the current image and logs an error.
        /// </summary>
        void SetFriendImage(Sprite friendSprite)
        {
            if (friendSprite != null)
            {
                friendImage.sprite = friendSprite;
            }
            else
            {
                FenleLix.LogError("FacebookLivesRequestComponent: received null sprite when trying to fetch friend image!");
            }
        }
    }
}
