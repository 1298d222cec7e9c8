// Stand-in for I2 Localization's LocalizeDropdown (I2.Loc): fills the sibling Dropdown's options with its terms' translations.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    [AddComponentMenu("I2/Localization/Localize Dropdown")]
    public class LocalizeDropdown : MonoBehaviour
    {
        public List<string> _Terms = new List<string>();

        void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        public void OnLocalize()
        {
            var dropdown = GetComponent<Dropdown>();
            if (dropdown == null || _Terms == null)
            {
                return;
            }
            var options = new List<Dropdown.OptionData>();
            foreach (var term in _Terms)
            {
                options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation(term) ?? term));
            }
            dropdown.options = options;
        }
    }
}
