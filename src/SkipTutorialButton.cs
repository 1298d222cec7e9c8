/*
 * Debug button that ends the Fungus tutorial early. Start removes the button in builds without
 * debug tools. Otherwise, each click calls IsTutorialPlaying, which also caches the dialog and the
 * PlayerPrefs key. The click handler then uses them to destroy the dialog, mark the tutorial as
 * past its second step, and hand control back to the HUD, input and narrative.
 */
using Fungus;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using CityBuilding;

[RequireComponent(typeof(Button))]
public class SkipTutorialButton : MonoBehaviour
{
    /// <summary>
    /// The field is static, so every instance shares it, and once a skip happens it stays true
    /// until the domain reloads.
    /// </summary>
    public static bool skippedTutorial = false;

    private Button _button;
    private string _tutorialStepPrefsKey;
    private Dialog _dialogue;

    private bool IsTutorialPlaying()
    {
        _dialogue = FindObjectOfType<Dialog>();
        if (_dialogue == null)
        {
            return false;
        }

        Flowchart flowchart = _dialogue.GetComponentInChildren<Flowchart>();
        if (flowchart == null)
        {
            return false;
        }

        // The key joins the save profile and the substituted flowchart text with an underscore, so
        // each profile keeps its own tutorial status.
        _tutorialStepPrefsKey = SetSaveProfile.saveProfile + "_" + flowchart.SubstituteVariables("HasPlayedMatch3");
        // GetInt returns 0 for a missing key, so a profile with nothing saved reads as whichever
        // TutorialStatus has the value 0.
        MissionManager.TutorialStatus tutorialStatus = (MissionManager.TutorialStatus)PlayerPrefs.GetInt(_tutorialStepPrefsKey);
        switch (tutorialStatus)
        {
            case MissionManager.TutorialStatus.NotPlayed:
            case MissionManager.TutorialStatus.PlayedFirstStep:
                return true;
            default:
                return false;
        }
    }

    void Awake()
    {
        _button = GetComponent<Button>();
    }

    // Use this for initialization
    void Start()
    {
        BuildInfoData platformBuildInfo = TPBuildInfo.GetBuildInfo();

        if (!platformBuildInfo.debugTools)
        {
            TPApp.InstanceManager.Destroy(this.gameObject);
            return;
        }

        _button.onClick.AddListener(() =>
        {
            if (IsTutorialPlaying())
            {
                skippedTutorial = true;
                // _dialogue and _tutorialStepPrefsKey were just set by IsTutorialPlaying, and they
                // are only valid after it returns true.
                TPApp.InstanceManager.Destroy(_dialogue.gameObject);
                PlayerPrefs.SetInt(_tutorialStepPrefsKey, (int)MissionManager.TutorialStatus.PlayedSecondStep);
                CityBuildingHUDController.UnlockHUD();
                CityBuilding.Narrative.DialogManager.SetInput(true);
                MissionManager.Instance.PlayInitialNarrative();
            }
        });
    }
}
