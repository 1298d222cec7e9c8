/*
 * Flag values are powers of two, so LivesButton | ShopButton equals 3.
 */
using System;

namespace Valroren.DailyReward
{
    [Flags]
    public enum HudDestination
    {
        LivesButton = 1,
        ShopButton = 2,
        SettingsButton = 4
    }
}
