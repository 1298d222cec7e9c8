/*
 * Float comparison that treats values within |delta|, inclusive, as equal, so a negative delta
 * works too.
 */
using System;

namespace FendaDex
{
    public static class MathUtils
    {
        public static bool IsNearlyEqualTo(this float num1, float num2, float delta = 0.00001f)
        {
            return Math.Abs(num1 - num2) <= Math.Abs(delta);
        }
    }
}
