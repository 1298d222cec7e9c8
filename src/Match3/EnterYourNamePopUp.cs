/*
 * Popup that checks a typed player name against a bad-word detector and, when the name is
 * accepted, stores it with the dictionary term of the chosen dropdown option. CheckWord locks
 * interaction while it checks. On rejection it shakes the popup and unlocks it; otherwise it saves
 * the name and hides. Start creates the detector and registers a back-key handler that only shakes
 * the popup, and that handler is deregistered when the popup hides.
 */
namespace Match3
{
    using UnityEngine.UI;
    using UnityEngine;
    using System.Collections.Generic;
    using FendaDex;
    using DG.Tweening;

    public class EnterYourNamePopUp : PopupBase
    {
        public InputField inputNameFieldUI;
        public Dropdown treatmentPronounUI;

        private List<string> badWordsList;
        private TPBadWordsDetector badWordsDetector;

        public void CheckWord()
        {
            // Interaction is left off on success because the popup hides; only the rejection
            // branch turns it back on.
            _popupCanvasGroup.interactable = false;

            var playerName = inputNameFieldUI.text;

            if(playerName.Equals(string.Empty) || badWordsDetector.IsBadWord(playerName))
            {
                PlayNegativeFeedback();
                _popupCanvasGroup.interactable = true;
            }
            else
            {
                var selectedOptionText = treatmentPronounUI.options[treatmentPronounUI.value].text;
                var dropdownLocalization = treatmentPronounUI.GetComponent<I2.Loc.LocalizeDropdown>();
                var selectedOptionTerm = string.Empty;

                // Looks for the localization term whose current translation equals the shown
                // option text; if none matches, an empty term is stored with the name.
                foreach (var term in dropdownLocalization._Terms )
                {
                    var termLocalization = I2.Loc.LocalizationManager.GetTermTranslation(term);
                    if(termLocalization.Equals(selectedOptionText))
                    {
                        selectedOptionTerm = term;
                        break;
                    }
                }

                PlayerStatus.SetPlayerName(selectedOptionTerm, playerName);
                Hide();
            }
        }

        public void PlayNegativeFeedback()
        {
            var tween = popup.transform.DOShakePosition(0.5f, new Vector3(40, 40, 0), 16, 90);
            tween.Play();
        }

        private void RegisterBackKeyFeedback()
        {
            // The handler registers itself again after each press, so later back-key presses also
            // get the shake instead of closing the popup.
            TPBackKeyManager.RegisterBackKeyEvent(() => {
                PlayNegativeFeedback();
                RegisterBackKeyFeedback();
            });
        }

        private void Init()
        {
            badWordsDetector = new TPBadWordsDetector();
            RegisterBackKeyFeedback();

            OnHide += () => {
                TPBackKeyManager.DeRegisterBackKeyEvent();
            };
        }

        private void Start()
        {
            base.Start();
            Init();
        }
    }
}
