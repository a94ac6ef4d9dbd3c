/*
 * Extension helpers for URLs, flag enums, DateTime values and strings; each method stands alone
 * and shares no state with the others. The two Tmx8601 methods use the same fixed pattern, so text
 * produced by ToTmx8601 parses back with FromTmx8601.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using TELTATRO.CoreKit;

namespace TELTATRO.Net3CoreKit
{
    public static class ExtensionMethods {

        public static string[] ToSegments(this IUrl url) {
            return new Url(url.ToNoScheme()).ToRelativeSegments(null);
        }

        /// <summary>
        /// Returns true when the two values share any set bit, not only when all bits of
        /// enumInstance are set; with 6 and 3, 6 &amp; 3 = 2, so true. A zero-valued member never
        /// matches, and any non-enum T gives false.
        /// </summary>
        public static bool Contains<T>(this T flagToCheck, T enumInstance) where T : struct,IConvertible {
            if (!typeof(T).IsEnum) return false;
            return (flagToCheck.ToInt32(null) & enumInstance.ToInt32(null)) != 0;
        }

        public static DateTime ToCompact(this DateTime datetime) {
            // Rounds to the nearest 100000 ticks (10 ms) with Math.Round's default to-even
            // midpoint rule, so 1234567 ticks becomes 12.34567, then 12, then 1200000. The
            // result's Kind is Unspecified.
            long ticks = (long)Math.Round(datetime.Ticks / 100000.0) * 100000;
            return new DateTime(ticks);
        }

        /// <summary>
        /// The Z is a literal suffix, and the value is written as it stands without conversion to
        /// UTC.
        /// </summary>
        public static String ToTmx8601(this DateTime datetime) {
            return datetime.ToString("yyyyMMdd\\THHmmss\\Z", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Null, empty or unparsable input yields null rather than an exception.
        /// </summary>
        public static DateTime? FromTmx8601(this String iso8601) {
            if (String.IsNullOrEmpty(iso8601)) return null;
            try {
                return DateTime.ParseExact(iso8601, "yyyyMMdd\\THHmmss\\Z", DateTimeFormatInfo.InvariantInfo);
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// The separator goes only between items, so an empty sequence gives an empty string.
        /// </summary>
        public static string Join(this IEnumerable e, string separator) {
            var sb = new StringBuilder();
            bool first = true;
            foreach (var o in e) {
                if (!first) sb.Append(separator);
                first = false;
                sb.Append(o.ToString());
            }
            return sb.ToString();
        }

        public static string Fmt(this string s, params object[] args) {
            return string.Format(s, args);
        }

        public static string TrimEndSlashes(this String input) {
            return input.TrimEnd('/', '\\');
        }

        [DebuggerStepThrough]
        public static string ShrinkWhitespace(this string s) {
            // Replaces each whitespace run with one space and trims the ends, so "  a\t\n b "
            // becomes "a b".
            var r = new Regex(@"(\s+)", RegexOptions.Compiled);
            // ReSharper disable RedundantStringFormatCall
            var rv = r.Replace(s, string.Format(@" "));
            // ReSharper restore RedundantStringFormatCall
            return rv.Trim();
        }

        public static bool IsNullOrEmpty(this String s) {
            return String.IsNullOrEmpty(s);
        }
    }
}
