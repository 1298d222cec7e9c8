/*
 * Serializable wrapper so an AnimationCurve can be edited as a field.
 */
using System;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    [Serializable]
    public class CustomEaseCurve
    {
        public AnimationCurve customCurve;
    }
}
