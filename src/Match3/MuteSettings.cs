/*
 * Bit flags for muting; MuteAll combines MuteBGM and MuteSFX, value 3.
 */
using System;

namespace Match3
{
    [Flags]
    public enum MuteSettings
    {
        MuteBGM = 1,
        MuteSFX = 2,
        MuteAll = MuteBGM | MuteSFX
    }
}
