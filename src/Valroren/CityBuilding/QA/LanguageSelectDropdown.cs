/*
 * QA dropdown that lists every localization language and switches the current language when an
 * entry is picked. Awake fills it and selects the language already active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using CityBuilding;

namespace Valroren.CityBuilding.QA
{
    [RequireComponent(typeof(Dropdown))]
    public class LanguageSelectDropdown : MonoBehaviour
    {
        private Dropdown dropdown;
        private List<string> languages;

        private void InitLanguages()
        {
            // Option i of the dropdown is built from languages[i], so a dropdown index maps
            // directly to a language in this list.
            languages = LocalizationManager.GetAllLanguages();
            FendaDex.FenleLix.Assert(languages != null);
        }

        void InitDropdown()
        {
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            foreach (string language in languages)
            {
                options.Add(new Dropdown.OptionData(language));
            }

            dropdown.options = options;
            // The listener is added before the current language is selected, so the initial
            // selection also goes through ChangeLanguage.
            dropdown.onValueChanged.AddListener(ChangeLanguage);
            SelectCurrentLanguage();
        }

        void SelectCurrentLanguage()
        {
            string language = LocalizationManager.CurrentLanguage;
            int languageCount = languages.Count;

            // If the current language is not in the list, no entry is selected and the dropdown
            // keeps its default value.
            for (int i = 0; i < languageCount; i++)
            {
                string testLanguage = languages[i];
                if (testLanguage.Equals(language))
                {
                    ChangeLanguage(i);
                    dropdown.value = i;
                    break;
                }
            }
        }

        void ChangeLanguage(int languageIndex)
        {
            string language = languages[languageIndex];
            FendaDex.FenleLix.Assert(LocalizationManager.HasLanguage(language));

            LocalizationManager.CurrentLanguage = language;
        }

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
            InitLanguages();
            InitDropdown();
        }
    }
}
