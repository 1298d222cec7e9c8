/*
 * Parses strings into each numeric type and returns the caller's default instead of failing. Every
 * method calls that type's TryParse with its default number style and the current culture. A
 * failed TryParse sets its out value to zero, so each method writes the default back on failure.
 */
namespace FendaDex.GarroNor
{
    public static class TryParseWithDefault
    {
        public static short ToInt16(string valueToParse, short defaultValue)
        {
            // TryParse overwrites this value either way; only the failure branch below keeps the
            // default.
            var result = defaultValue;

            // Null, empty, non-numeric and out-of-range input all fail here. For example,
            // ToInt16("40000", 7) returns 7 because 40000 is above 32767.
            if (!short.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }
        
        public static int ToInt32(string valueToParse, int defaultValue)
        {
            var result = defaultValue;

            if (!int.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static long ToInt64(string valueToParse, long defaultValue)
        {
            var result = defaultValue;

            if (!long.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static ushort ToUInt16(string valueToParse, ushort defaultValue)
        {
            var result = defaultValue;

            // Text with a minus sign, such as "-1", fails for the unsigned types and gives the
            // default.
            if (!ushort.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static uint ToUInt32(string valueToParse, uint defaultValue)
        {
            var result = defaultValue;

            if (!uint.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static ulong ToUInt64(string valueToParse, ulong defaultValue)
        {
            var result = defaultValue;

            if (!ulong.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static float ToSingle(string valueToParse, float defaultValue)
        {
            var result = defaultValue;

            // Parsing follows the current culture, so "1.5" can fail or read the dot as a group
            // separator where the decimal separator is a comma.
            if (!float.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static double ToDouble(string valueToParse, double defaultValue)
        {
            var result = defaultValue;

            if (!double.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static decimal ToDecimal(string valueToParse, decimal defaultValue)
        {
            var result = defaultValue;

            // Also culture-dependent. Values beyond decimal's range fail and give the default.
            if (!decimal.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static byte ToByte(string valueToParse, byte defaultValue)
        {
            var result = defaultValue;

            // Accepts 0 to 255; "256" or "-1" returns the default.
            if (!byte.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        public static sbyte ToSByte(string valueToParse, sbyte defaultValue)
        {
            var result = defaultValue;

            // Accepts -128 to 127; "128" returns the default.
            if (!sbyte.TryParse(valueToParse, out result))
            {
                result = defaultValue;
            }

            return result;
        }
    }
}
