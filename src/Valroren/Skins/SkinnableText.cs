/*
 * Applies a TextSkin to a plain Text. The color is always set, since TextSkin.GetColor returns
 * true. A non-empty localeKey is written as the text itself, without translation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Skins
{
    [RequireComponent(typeof(Text))]
    public class SkinnableText : SkinnableBase<Text>
    { 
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
                    _skinnableComponent.text = textSkin.localeKey;
                }
            }
        }
    }
}
