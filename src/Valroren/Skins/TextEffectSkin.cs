/*
 * Holds outline and shadow colors for text effects. Each getter always outputs its color but
 * returns the enable flag, which tells callers whether to apply it. Defaults are a white outline
 * and a black shadow.
 */
using UnityEngine;

namespace Valroren.Skins
{
    [System.Serializable]
    public class TextEffectSkin : BaseSkin
    {
        public bool EnableOutlineSkin;
        public bool EnableShadowSkin;
        public Color OutlineColor = Color.white;
        public Color ShadowColor = Color.black;

        public bool GetOutlineColor(out Color colorOutput)
        {
            colorOutput = OutlineColor;
            return EnableOutlineSkin;
        }

        public bool GetShadowColor(out Color colorOutput)
        {
            colorOutput = ShadowColor;
            return EnableShadowSkin;
        }
    }
}
