/*
 * Evaluates a trigger from a key and value string; only the days-out key is known, and any other
 * key logs a warning and fails.
 */
using System;
using System.Globalization;
using FendaDex;
using Match3;

namespace ModularBundle
{
    public static class ModularBundleTriggers
    {
        public const string K_DAYSOUT = "daysOut";

        public static bool ValidateTrigger(ref string key, ref string value)
        {
            switch (key)
            {
                case K_DAYSOUT:
                    double days;
                    // Invariant culture makes "1.5" mean one and a half days on every device; text
                    // that will not parse fails the trigger.
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out days))
                    {
                        return false;
                    }
                    // Passes once the days since the last application pause reach the value, e.g.
                    // value "2" passes after 3 days.
                    return (DateTime.Now - PlayerStatus.GetLastApplicationPauseDate()).TotalDays >= days;
                default:
                    FenleLix.LogWarning("[ModularBundleTriggers] Unknown trigger " + key);
                    return false;
            }
        }
    }
}
