/*
 * Flags enum of destroy effects; each value is a separate bit, so values can be combined.
 */
using System;

namespace Match3
{
    [Flags]
    public enum DestroyMethod
    {
        Default = 1,
        Line = 2,
        Collumn = 4,
        Area = 8,
        Rainbow = 16
    }
}
