// Stand-in for I2 Localization's Localize component (I2.Loc): shows its term's translation, with the object's parameters, in the sibling Text or TextMesh Pro text.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    [AddComponentMenu("I2/Localization/I2 Localize")]
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;

        [NonSerialized] public string FinalTerm;

        [NonSerialized] string lastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        void OnEnable()
        {
            OnLocalize();
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                FinalTerm = mTerm = primary;
            }
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy))
            {
                return;
            }
            string language = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(language))
            {
                return;
            }
            if (!Force && lastLocalizedLanguage == language)
            {
                return;
            }
            lastLocalizedLanguage = language;
            var label = GetComponent<Text>();
            var tmpLabel = GetComponent<TMP_Text>();
            if (string.IsNullOrEmpty(FinalTerm))
            {
                FinalTerm = !string.IsNullOrEmpty(mTerm) ? mTerm : (label != null ? label.text : (tmpLabel != null ? tmpLabel.text : null));
            }
            if (string.IsNullOrEmpty(FinalTerm) || FinalTerm == "-")
            {
                return;
            }
            // Right-to-left text is never reshaped here, where I2 Localization's Localize fixes it
            // when the current language is right-to-left.
            string translation = LocalizationManager.GetTranslation(FinalTerm, false);
            if (translation == null)
            {
                return;
            }
            LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
            if (label != null)
            {
                label.text = translation;
            }
            if (tmpLabel != null)
            {
                tmpLabel.text = translation;
            }
        }
    }
}
