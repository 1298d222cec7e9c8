/*
 * Serializable pair of float bounds that converts implicitly to and from Vector2, with Min as x
 * and Max as y.
 */
using System;
using UnityEngine;

namespace FendaDex.DataStructures
{
    [Serializable]
    public struct FloatRange
    {
        public float Min;

        public float Max;

        /// <summary>
        /// No ordering is enforced, so Min may be greater than Max.
        /// </summary>
        public FloatRange(float min, float max)
        {
            this.Min = min;
            this.Max = max;
        }

        public static implicit operator Vector2(FloatRange v)
        {
            return new Vector2(v.Min, v.Max);
        }

        public static implicit operator FloatRange(Vector2 v)
        {
            return new FloatRange(v.x, v.y);
        }
    }
}
