using System;
using System.Globalization;

namespace RENBERA.SQLiteDatabase.Helpers
{
    /// <summary>
    /// Prevody hodnot mezi VO a sloupci databaze (bool = TINYINT 0/1, datum = UTC text).
    /// </summary>
    public static class Convertors
    {
        // pevna delka (7 desetinnych mist) - text se radi stejne jako cas; mezera a 'Z' jako parametry DateTime v System.Data.SQLite
        private const string CONST_DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff'Z'";

        public static string DateTimeISO8601(this DateTime value)
        {
            // Local times are shifted to UTC first. Unspecified and Utc values are written
            // unchanged, so Unspecified is taken as UTC.
            return (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).ToString(CONST_DateFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime DateTimeISO8601(this string value)
        {
            // The result has Kind Utc. Null throws ArgumentNullException, and text that is not a
            // date throws FormatException.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static byte BoolToNumber(this bool value)
        {
            return (byte)(value ? 1 : 0);
        }

        public static bool NumberToBool(this byte value)
        {
            // Any nonzero byte reads as true, not only 1.
            return value != 0;
        }

        public static Guid? StringToNullGuid(string value)
        {
            // Null and unparsable text both give null.
            return Guid.TryParse(value, out Guid guid) ? guid : null;
        }
    }
}
