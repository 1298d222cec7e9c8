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
    }
}
