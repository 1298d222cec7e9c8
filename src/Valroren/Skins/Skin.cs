/*
 * Groups named skin entries by kind in string-keyed dictionaries; none has an initializer, so each
 * is null until assigned.
 */
using System.Collections.Generic;

namespace Valroren.Skins
{
    public class Skin
    {
        public Dictionary<string, ImageSkin> imageSkins;
        public Dictionary<string, TextSkin> textSkins;
        public Dictionary<string, PrefabSkin> prefabSkins;
        public Dictionary<string, LayoutSkin> layoutSkins;
        public Dictionary<string, RawImageSkin> rawImageSkins;
        public Dictionary<string, AudioSkin> AudioSkins;
        public Dictionary<string, TextEffectSkin> TextEffects;
    }
}
