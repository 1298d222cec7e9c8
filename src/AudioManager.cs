/*
 * Maps the player's mute setting to a named snapshot and asks TPApp.Audio to blend to it over a
 * short time. There is one mapping for normal play and one for while a popup is shown. A lazily
 * created singleton component is also kept.
 */
using FendaDex;
using UnityEngine;
using Match3;

public class AudioManager : MonoBehaviour {
    public static AudioManager _instance;

    /// <summary>
    /// If no instance exists, this creates a GameObject and adds the component. Unity runs Awake
    /// during AddComponent, so _instance is already set when the assignment repeats it.
    /// </summary>
    public static AudioManager instance {
        get {
            if(_instance == null) {
                //Create new Instance of an Audio Manager
                GameObject go = new GameObject("_AudioManager");
                _instance = go.AddComponent<AudioManager>();
            }
            return _instance;
        }
    }
    public static void TransitionToDefaultSnapshot(float transitionTime = 0.2f)
    {
        string snapshotName;
        switch(PlayerStatus.GetMuteStatus()) {
            case MuteSettings.MuteAll:
                snapshotName = "Mute_All";
                break;
            case MuteSettings.MuteBGM:
                snapshotName = "Mute_BGM";
                break;
            case MuteSettings.MuteSFX:
                snapshotName = "Mute_SFX";
                break;
            default:
                snapshotName = "Default";
                break;
        }
        TPApp.Audio.TransitionToSnapshot(snapshotName, transitionTime);
    }

    public static void TransitionToPopupSnapshot(float transitionTime = 0.2f)
    {
        string snapshotName;
        switch (PlayerStatus.GetMuteStatus())
        {
            case MuteSettings.MuteAll:
                snapshotName = "Mute_All";
                break;
            case MuteSettings.MuteBGM:
                snapshotName = "Mute_BGM";
                break;
            case MuteSettings.MuteSFX:
                // This mapping differs from the default one only for MuteSFX and for the unmuted
                // case. MuteAll and MuteBGM reuse the same snapshot names as outside popups.
                snapshotName = "On_Popup_Shown_Mute_SFX";
                break;
            default:
                snapshotName = "On_Popup_Shown";
                break;
        }
        TPApp.Audio.TransitionToSnapshot(snapshotName, transitionTime);
    }
    
    // Use this for initialization
    private void Awake() {
        // Whichever AudioManager awakes last becomes the static instance, replacing any earlier
        // one.
        _instance = this;
    }
}
