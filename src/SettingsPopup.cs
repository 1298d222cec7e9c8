/*
 * Backs the settings popup. Init, run from Start, loads the mute flags and notification blocking
 * into the toggles, finds the current language's index, and subscribes to Facebook login and
 * logout results. Toggle handlers write changes back to PlayerStatus or the notification manager,
 * and ChangeLanguage cycles the localization language. A Facebook click locks the popup and screen
 * until a result arrives. A failed result sets showFacebookFeedback, hides the popup, and shows a
 * not-connected popup that reopens settings.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using Match3;
using Valroren.HUD;
using Valroren.LocalNotifications;
using Valroren.ScreenFlow;
using Valroren.Social;
using FendaDex;
using FendaDex.Analytics;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingsPopup : PopupBase
{
    [Header("Settings")]
    public AudioMixerGroup BGMGroup;
    public AudioMixerGroup SFXGroup;

    /// <summary>
    /// On means muted, matching the flags Init reads.
    /// </summary>
    public Toggle BGMToogle;
    public Toggle SFXToogle;
    /// <summary>
    /// On means notifications are blocked, the inverse of IsNotificationAllowed.
    /// </summary>
    public Toggle localNotificationsToogle;

    public Localize facebookButtonLocalize;
    public Image facebookButtonImage;

    public LocalizationParamsManager facebookNameLocalizationManager;
    public GameObject facebookNameGroup;
    public Text facebookNameText;

    public Sprite facebookButtonBlue;
    public Sprite facebookButtonRed;

    public const string NOTIFICATION_ON_KEY = "settings_notification_on";
    public const string NOTIFICATION_OFF_KEY = "settings_notification_off";
    public const string FACEBOOK_CONNECTED_LOCALEKEY = "settings_facebook_connected_bt";
    public const string FACEBOOK_DISCONNECTED_LOCALEKEY = "settings_facebook_disconnected_bt";
    public const string TERMS_OF_USE_URL = "http://tos.publisher.example/?app=com.example.valroren";
    public const string POLICY_OF_PRIVACY_URL = "http://pp.publisher.example/?app=com.example.valroren";

    private LocalNotificationManager _localNotificationManager;

    private List<string> _languages;
    /// <summary>
    /// Stays 0 when InitLanguages finds no match for the current language.
    /// </summary>
    private int _languageIndex;

    private const string BGM_VOLUME_KEY = "BGM_VOLUME";
    private const string SFX_VOLUME_KEY = "SFX_VOLUME";

    private bool _showFacebookFeedback;
    /// <summary>
    /// Set once a failed login or logout has closed the popup; this class never resets it.
    /// </summary>
    public bool showFacebookFeedback { get { return _showFacebookFeedback; } }

    public void ChangeLanguage(bool shiftLeft = false)
    {
        // Wraps at both ends: with three languages, going left from 0 gives 2 and going right from
        // 2 gives 0.
        if (shiftLeft)
        {
            _languageIndex -= 1;
            if (_languageIndex < 0)
            {
                _languageIndex = _languages.Count - 1;
            }
        }
        else
        {
            _languageIndex += 1;
            if (_languageIndex >= _languages.Count)
            {
                _languageIndex = 0;
            }
        }

        // The Assert checks that the picked name is a language the localization manager knows
        // before switching to it.
        string language = _languages[_languageIndex];
        FenleLix.Assert(LocalizationManager.HasLanguage(language));

        LocalizationManager.CurrentLanguage = language;
    }

    public void SetBGMMute(bool mute)
    {
        TPApp.Audio.PlaySound("sfx_interface_generic_button");

        MuteSettings settings = PlayerStatus.GetMuteStatus();
        if (mute)
        {
            // OR sets only the BGM flag and AND with its complement clears only it, so the SFX
            // flag is kept. For example, SFX-muted plus mute gives both flags.
            settings = settings | MuteSettings.MuteBGM;
        }
        else
        {
            settings = settings & (~MuteSettings.MuteBGM);
        }
        PlayerStatus.SetMuteStatus(settings);
        AudioManager.TransitionToDefaultSnapshot();
    }

    public void SetSFXMute(bool mute)
    {
        TPApp.Audio.PlaySound("sfx_interface_generic_button");

        MuteSettings settings = PlayerStatus.GetMuteStatus();
        if (mute)
        {
            settings = settings | MuteSettings.MuteSFX;
        }
        else
        {
            settings = settings & (~MuteSettings.MuteSFX);
        }
        PlayerStatus.SetMuteStatus(settings);
        AudioManager.TransitionToDefaultSnapshot();
    }

    public void SetNotificationsBlocked(bool block)
    {
        if (block)
        {
            _localNotificationManager.BlockNotifications();
        }
        else
        {
            _localNotificationManager.AllowNotifications();
            // If allowing did not take effect, the toggle is turned back on so it still shows
            // notifications as blocked.
            if (!_localNotificationManager.IsNotificationAllowed())
            {
                localNotificationsToogle.isOn = true;
            }
        }
    }

    public void OpenTermsOfUse()
    {
        Application.OpenURL(TERMS_OF_USE_URL);
    }

    public void OpenPolicyOfPrivacy()
    {
        Application.OpenURL(POLICY_OF_PRIVACY_URL);
    }

    public void FacebookButtonOnClick()
    {
        // Stays locked until OnLogInFinished or OnLogOutFinished calls SetInteractable(true).
        SetInteractable(false);
        TPApp.Audio.PlaySound("sfx_interface_generic_button");

        if (FacebookManager.instance.IsLoggedIn())
        {
            FacebookManager.instance.Logout();
        }
        else
        {
            FacebookManager.instance.Login();
        }
    }

    private void InitLanguages()
    {
        _languages = LocalizationManager.GetAllLanguages();
        FenleLix.Assert(_languages != null);

        string currentLanguage = LocalizationManager.CurrentLanguage;
        // The last matching index wins; with no match, _languageIndex keeps its value.
        for (int i = 0; i < _languages.Count; i++)
        {
            string language = _languages[i];
            if (language.Equals(currentLanguage))
            {
                _languageIndex = i;
            }
        }
    }

    private void UpdateFacebookButtonState()
    {
        if (FacebookManager.instance.IsLoggedIn())
        {
            facebookButtonLocalize.SetTerm(FACEBOOK_CONNECTED_LOCALEKEY);
            facebookButtonImage.sprite = facebookButtonRed;
            // Fills the first localization parameter with the user's name, so _Params needs at
            // least one entry.
            facebookNameLocalizationManager.SetParameterValue(facebookNameLocalizationManager._Params[0].Name, TPApp.Login.LoggedUser.Name);
            facebookNameGroup.SetActive(true);
        }
        else
        {
            facebookButtonLocalize.SetTerm(FACEBOOK_DISCONNECTED_LOCALEKEY);
            facebookButtonImage.sprite = facebookButtonBlue;
            facebookNameGroup.SetActive(false);
        }
    }
    
    private void OnLogInFinished(FacebookLogInOutResult result)
     {
        SetInteractable(true);
        // A failure closes the popup for feedback, and the button state is still refreshed
        // afterwards.
        if(!result.success)
        {
            FenleLix.Log("SettingsPopup: facebook login failed - " + result.message);
            CloseSettingsForFeedback();
        }

        UpdateFacebookButtonState();
    }
    
    private void OnLogOutFinished(FacebookLogInOutResult result)
     {
        SetInteractable(true);
        if(!result.success)
        {
            FenleLix.Log("SettingsPopup: facebook logout failed - " + result.message);
            CloseSettingsForFeedback();
        }

        UpdateFacebookButtonState();
    }

    private void CloseSettingsForFeedback()
    {
        _showFacebookFeedback = true;
        HidePopUp();
        // The callback reopens settings when the not-connected popup invokes it.
        FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(()=> {
          SettingsScreenFlow.instance.ShowSettings();
        });
    }

    private void SetInteractable(bool isInteractable)
    {
        // Both this object and modal need a CanvasGroup; the back key follows the same flag.
        GetComponent<CanvasGroup>().interactable = isInteractable;
        modal.GetComponent<CanvasGroup>().interactable = isInteractable;
        TPBackKeyManager.EnableHandleBackKey(isInteractable);

        if(isInteractable)
        {
            TPTouchLocker.UnlockScreen();
        }
        else
        {
            TPTouchLocker.LockScreen(Valroren.AppManager.instance.waitingScreenPrefab);
        }
    }

    private void Init()
    {
        MuteSettings settings = PlayerStatus.GetMuteStatus();
        _localNotificationManager = LocalNotificationManager.instance;

        // A set flag turns its toggle on.
        BGMToogle.isOn = !((settings & MuteSettings.MuteBGM) == 0);
        SFXToogle.isOn = !((settings & MuteSettings.MuteSFX) == 0);
        localNotificationsToogle.isOn = !_localNotificationManager.IsNotificationAllowed();

        UpdateFacebookButtonState();
        InitLanguages();

        // Init adds these listeners each time it runs; OnDestroy removes them.
        FacebookManager.instance.AddLogInListener(OnLogInFinished);
        FacebookManager.instance.AddLogOutListener(OnLogOutFinished);
    }

    // Use this for initialization
    private void Start()
    {
        base.Start();
        Init();
    }

    private void OnDestroy()
    {
        FacebookManager.instance.RemoveLogInListener(OnLogInFinished);
        FacebookManager.instance.RemoveLogOutListener(OnLogOutFinished);
    }
}
