/*
 * Recolors the Outline and plain Shadow effects on the text's object from the TextEffectSkin for
 * skinnableId. Each is changed only when that effect exists and its enable flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Skins
{
    [RequireComponent(typeof(Text))]
    public class SkinnableTextEffect : SkinnableBase<Text>
    {
        protected override void ApplySkins()
        {
            var textEffectSkin = SkinManager.GetTextEffectSkin(skinnableId);

            if (_skinnableComponent != null && textEffectSkin != null)
            {
                Color outlineColor;
                Color shadowColor;
                var outline = _skinnableComponent.gameObject.GetComponent<Outline>();
                // Outline derives from Shadow, so GetComponents<Shadow> also returns outlines; the
                // exact type match picks a plain Shadow.
                var shadow = System.Array.Find(_skinnableComponent.gameObject.GetComponents<Shadow>(), s => s.GetType() == typeof(Shadow));

                if (outline != null && textEffectSkin.GetOutlineColor(out outlineColor))
                {
                    outline.effectColor = new Color(outlineColor[0], outlineColor[1], outlineColor[2], outlineColor[3]);
                }

                if (shadow != null && textEffectSkin.GetShadowColor(out shadowColor))
                {
                    shadow.effectColor = new Color(shadowColor[0], shadowColor[1], shadowColor[2], shadowColor[3]);
                }
            }
        }
    }
}
