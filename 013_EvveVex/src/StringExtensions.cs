using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace EvveVex
{
    public static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string NotNull(this string value)
        {
            return value ?? "";
        }

        public static int SafeLength(this string value)
        {
            return value == null ? 0 : value.Length;
        }

        /// <summary>
        /// "a, b,,c" gives a, b and c; null gives nothing.
        /// </summary>
        public static IEnumerable<string> CommaSplit(this string value)
        {
            if (value == null) return Enumerable.Empty<string>();
            return value.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0);
        }

        public static string CommaJoin(this IEnumerable<string> values)
        {
            return string.Join(",", values);
        }

        public static int OCompare(string a, string b)
        {
            return string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// Appends the character when the text does not already end with it.
        /// </summary>
        public static string With(this string value, char end)
        {
            value = value.NotNull();
            return value.Length > 0 && value[value.Length - 1] == end ? value : value + end;
        }
    }

    /// <summary>
    /// Kept apart from StringExtensions so that the string helpers load without WPF.
    /// </summary>
    public static class InlineExtensions
    {
        /// <summary>
        /// Text split into runs and line breaks.
        /// </summary>
        public static IEnumerable<System.Windows.Documents.Inline> Inlines(this string value)
        {
            var lines = value.NotNull().Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) yield return new System.Windows.Documents.LineBreak();
                if (lines[i].Length > 0) yield return new System.Windows.Documents.Run(lines[i]);
            }
        }
    }

    public static class InvariantConvertionExtensions
    {
        public static string ToIString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static int ToIInt(this string value, int def)
        {
            int r;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : def;
        }

        public static double ToIDouble(this string value, double def)
        {
            double r;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : def;
        }

        public static bool ToBool(this int value)
        {
            return value != 0;
        }

        /// <summary>
        /// Invariant text with a fixed number of decimals; a negative count gives at most that many,
        /// without trailing zeros (25.00 with -2 gives "25", 29.97 gives "29.97").
        /// </summary>
        public static string ToFixed(this double value, int digits)
        {
            if (digits >= 0) return value.ToString("F" + digits.ToIString(), CultureInfo.InvariantCulture);
            return Math.Round(value, -digits).ToString("0." + new string('#', -digits), CultureInfo.InvariantCulture);
        }

        public static int GetHResult(this Exception exception)
        {
            return Marshal.GetHRForException(exception);
        }

        /// <summary>
        /// Milliseconds-precise invariant time stamp for log lines.
        /// </summary>
        public static string MsString(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static string MsString(this TimeSpan time)
        {
            return time.TotalMilliseconds.ToString("0.000", CultureInfo.InvariantCulture) + " ms";
        }
    }

    public static class XElementExtensions
    {
        public static void AddAttribute(this XElement element, XName name, string value)
        {
            element.Add(new XAttribute(name, value));
        }
    }

    public static class FreezableExtensions
    {
        public static T Freezed<T>(this T value) where T : System.Windows.Freezable
        {
            if (value.CanFreeze) value.Freeze();
            return value;
        }
    }

    /// <summary>
    /// Writes a whole file with write-through, so the data is on disk when Write returns.
    /// </summary>
    public static class FileWriteThrough
    {
        public static void Write(string file, byte[] data, int count)
        {
            using (var fs = new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 4096, System.IO.FileOptions.WriteThrough))
                fs.Write(data, 0, count);
        }
    }
}
