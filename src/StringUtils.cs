/*
 * Lenient string-to-bool parsing and invariant, thousands-separated integer formatting.
 */
using System;
using System.Globalization;

public static class StringUtils
{
    public static bool ToBool(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        string trimmed = value.Trim();
        bool result;
        // Tries true/false first, then integers (nonzero is true, so " 2 " gives true), then "yes"
        // or "on" ignoring case; anything else is false.
        if (bool.TryParse(trimmed, out result))
        {
            return result;
        }

        int number;
        if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
        {
            return number != 0;
        }

        return string.Equals(trimmed, "yes", StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, "on", StringComparison.OrdinalIgnoreCase);
    }

    public static string GetFormattedIntString(int value)
    {
        // N0 with the invariant culture gives 1234567 as "1,234,567" whatever the device locale.
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }
}
