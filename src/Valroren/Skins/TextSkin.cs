/*
 * Holds a text color and a locale key. GetColor always returns true, so consumers always apply the
 * color. Validate fails only when skinnableId is null or empty.
 */
using System;
using UnityEngine;

namespace Valroren.Skins
{
    [Serializable]
    public class TextSkin : BaseSkin
    {
        public string localeKey; //localized string key
        public Color color = Color.white;

        public bool GetColor(out Color colorOutput)
        {
            colorOutput = color;
            return true;
        }

        public bool Validate(out string errorMessage)
        {
            if (string.IsNullOrEmpty(skinnableId))
            {
                errorMessage = "missing skinnableId";
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}
