/*
 * Applies a TextSkin to a localized Text. The color is always set. A non-empty locale key becomes
 * the Localize term only if a translation exists for it; otherwise a warning is logged and the
 * term is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Valroren.Skins
{
    [RequireComponent(typeof(Text))]
    [RequireComponent(typeof(Localize))]
    public class SkinnableLocalizedText : SkinnableBase<Text>
    {
        private Localize _localize;

        protected override void ApplySkins()
        {
            var textSkin = SkinManager.GetTextSkin(skinnableId);

            if (_skinnableComponent != null && textSkin != null)
            {
                Color color;
                if (textSkin.GetColor(out color))
                {
                    _skinnableComponent.color = color;
                }

                if (!string.IsNullOrEmpty(textSkin.localeKey))
                {
                    string translation;
                    if (LocalizationManager.TryGetTranslation(textSkin.localeKey, out translation))
                    {
                        _localize.SetTerm(textSkin.localeKey);
                    }
                    else
                    {
                        FendaDex.FenleLix.LogWarning(string.Format("SkinnableLocalizedText: invalid locale key! {0}", textSkin.localeKey));
                    }
                }
            }
        }

        protected override void Awake()
        {
            _localize = GetComponent<Localize>();
            // _localize is assigned before this because base.Awake calls ApplySkins, which uses
            // it.
            base.Awake();
        }
    }
}
