/*
 * Helpers for turning sensor readings into display text and for lenient JSON and array handling.
 * The SaturateValue overloads all end in the double or UInt32 version: float is widened to double,
 * and a nullable float gives "--" when null. Out-of-range readings for a given sensor mode become
 * "--", and an unknown mode becomes "---". The JSON helpers catch deserialization exceptions and
 * return default or false instead of letting them propagate.
 */
using System;
using SolvoRo.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace SolvoRo.Communication
{
    public static class Tools
    {
        public static string SaturateValue(double value, RealtimeSaturationMode saturationMode, int decimals = 1)
        {
            // Builds a custom format with the requested number of fractional zeros. For example,
            // decimals 2 gives "0.00", so 23.456 renders as "23.46". Decimals of 0 or less give
            // "0".
            var format = "0";
            if (decimals > 0)
            {
                format += ".";

                for (var i = 0; i < decimals; i++)
                {
                    format += "0";
                }
            }

            switch (saturationMode)
            {
                case RealtimeSaturationMode.None:
                    // ToString(format) uses the current culture, so the decimal separator may be a
                    // comma.
                    return value.ToString(format);

                case RealtimeSaturationMode.Humidity:
                    // Humidity has only a lower bound: 7.8 shows "--", while 7.9 and above are
                    // formatted.
                    if (value < 7.9)
                        return "--";
                    return value.ToString(format);
                case RealtimeSaturationMode.NTC:
                    // NTC blanks values at or beyond ±49.9, so 49.9 itself shows "--".
                    if (value <= -49.9 || value >= 49.9)
                        return "--";
                    return value.ToString(format);
                case RealtimeSaturationMode.PT:
                    // PT allows a wider negative range: -99.0 is formatted, while -99.9 or 49.9
                    // gives "--".
                    if (value <= -99.9 || value >= 49.9)
                        return "--";
                    return value.ToString(format);
                default:
                    // Three dashes mark an unknown mode, distinct from the two-dash out-of-range
                    // marker.
                    return "---";
            }
        }

        /// <summary>
        /// An unsigned value cannot be negative, so NTC and PT check only the upper bound: 49 is
        /// shown and 50 is blanked.
        /// </summary>
        public static string SaturateValue(UInt32 value, RealtimeSaturationMode saturationMode)
        {
            switch (saturationMode)
            {
                case RealtimeSaturationMode.None:
                    return $"{value}";

                case RealtimeSaturationMode.Humidity:
                    if (value < 8)
                        return "--";
                    return value.ToString();
                case RealtimeSaturationMode.NTC:
                    if (value > 49)
                        return "--";
                    return value.ToString();
                case RealtimeSaturationMode.PT:
                    if (value > 49)
                        return "--";
                    return value.ToString();
                default:
                    return "---";
            }
        }

        public static string SaturateValue(float value, RealtimeSaturationMode saturationMode, int decimals = 1)
        {
            return SaturateValue((double)value, saturationMode, decimals);
        }

        public static string SaturateValue(float? value, RealtimeSaturationMode saturationMode, int decimals = 1)
        {
            // A missing value renders the same as an out-of-range one.
            if (!value.HasValue)
                return "--";
            return SaturateValue(value.Value, saturationMode, decimals);
        }

        /// <summary>
        /// Extension on string. Any exception during deserialization is swallowed and default(T) is
        /// returned, null for reference types, so malformed input and a literal JSON null look the
        /// same to the caller.
        /// </summary>
        public static T DeserializeJson<T>(this string strInput)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(strInput);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static bool IsValidJson<T>(this string strInput)
        {
            // Trim runs outside the try, so a null string throws here.
            strInput = strInput.Trim();
            // Only the outer characters are checked first. A bare scalar such as "42" or "true"
            // returns false without being parsed.
            if ((strInput.StartsWith("{", StringComparison.InvariantCulture) && strInput.EndsWith("}", StringComparison.InvariantCulture)) || //For object
                (strInput.StartsWith("[", StringComparison.InvariantCulture) && strInput.EndsWith("]", StringComparison.InvariantCulture))) //For array
            {
                try
                {
                    // The parsed object is discarded; only whether parsing succeeded matters.
                    JsonConvert.DeserializeObject<T>(strInput);
                    return true;
                }
                catch //some other exception
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source makes the ?. expression null, and null >= 0 is false, so the result is
            // false. An empty toCheck matches at index 0 and returns true.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            // A new array of exactly length elements. For example, data of 10 items with index 2
            // and length 3 copies items 2, 3 and 4. A range running past the end makes Array.Copy
            // throw.
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
