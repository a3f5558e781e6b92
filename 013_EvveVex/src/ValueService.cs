/*
 * Picks, once per value type T, how values of T are written to and read from text, and joins such
 * texts into delimited lists. ValueService<T>.Service is resolved by ValueServices.Get<T>, which
 * matches T against a fixed set of primitive types, then hands types from WPF assemblies to
 * WpfValueServices, and otherwise uses ReflectionValueService<T>. DelegateValueService wraps a
 * writer and a reader, turning a failed read into false, and adds object-typed forms of both.
 * FromList and ToList only go through Service and its list separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvveVex
{
    /// <summary>
    /// The text form of saved values: invariant culture for numbers, the types' own invariant
    /// converters for WPF structures, a TryParse found by reflection for anything else.
    /// </summary>
    public static class ValueService<T>
    {
        /// <summary>
        /// A static readonly field of a generic class is set once per closed type, so Get&lt;T&gt;
        /// runs once for each T and every later call reuses that service.
        /// </summary>
        public static readonly IValueService<T> Service = ValueServices.Get<T>();

        /// <summary>
        /// Reads a list written by ToList; a positive count pads or cuts the result to that length.
        /// Entries that don't parse become default(T). Null text gives null.
        /// </summary>
        public static T[] FromList(string value, int count)
        {
            if (value == null) return null;
            // Empty text gives no entries rather than one empty entry, so an empty array written
            // by ToList reads back empty. StringSplitOptions.None keeps empty parts in place:
            // "1;;3" as int gives 1, 0, 3, because "" fails int.Parse and becomes default.
            var parts = value.Length == 0 ? new string[0] : value.Split(new[] { Separator }, StringSplitOptions.None);
            var list = parts.Select(t => Service.FromString(t)).ToList();
            // With count 4, "1;2" becomes 1, 2, 0, 0; with count 1 it becomes just 1. A count of
            // zero or below keeps whatever length the text had.
            if (count > 0)
            {
                while (list.Count < count) list.Add(default(T));
                if (list.Count > count) list.RemoveRange(count, list.Count - count);
            }
            return list.ToArray();
        }

        public static string ToList(T[] values)
        {
            // A null array writes null, which FromList reads back as null, while an empty array
            // writes "" and reads back as an empty array.
            return values == null ? null : string.Join(Separator, values.Select(t => Service.ToString(t)));
        }

        /// <summary>
        /// DelegateValueService returns null here, so every delegate-based service joins and splits
        /// on ";".
        /// </summary>
        static string Separator { get { return Service.ListSeparator() ?? ";"; } }
    }

    public static class ValueServiceExtensions
    {
        /// <summary>
        /// The value of the text, or default(T) when it doesn't parse.
        /// </summary>
        public static T FromString<T>(this IValueService<T> service, string value)
        {
            T result;
            // A failed read and a text that really holds default(T) both give the same result,
            // e.g. "x" and "0" both give 0 for int.
            return service.FromString(value, out result) ? result : default(T);
        }
    }

    /// <summary>
    /// A value service made of two delegates.
    /// </summary>
    public class DelegateValueService<T> : IValueService<T>, IValueService
    {
        readonly Func<T, string> To;
        readonly Func<string, T> From;

        public DelegateValueService(Func<T, string> to, Func<string, T> from)
        {
            To = to;
            From = from;
        }

        public string ToString(T value)
        {
            return To(value);
        }

        /// <summary>
        /// A null text or a converter that throws gives false.
        /// </summary>
        public bool FromString(string value, out T result)
        {
            // The result is reset first so it holds default(T) on every false return.
            result = default(T);
            if (value == null) return false;
            try
            {
                // Any exception from the reader, such as FormatException from int.Parse("x"), is
                // caught and reported as false.
                result = From(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string ListSeparator()
        {
            return null;
        }

        public string ObjToString(object value)
        {
            // The object must be a T; a value of another type fails the cast, and so does null
            // when T is a value type.
            return ToString((T)value);
        }

        public bool ObjFromString(string value, out object result)
        {
            T r;
            var b = FromString(value, out r);
            result = r;
            return b;
        }
    }

    static class ValueServices
    {
        /// <summary>
        /// Invariant culture keeps the saved text independent of the user's locale, so "1.5" is
        /// written and read the same everywhere.
        /// </summary>
        static readonly CultureInfo I = CultureInfo.InvariantCulture;

        public static IValueService<T> Get<T>()
        {
            var t = typeof(T);
            object s = null;
            // Bool is written in lowercase; double uses the "R" round-trip format so the parsed
            // number equals the one written. TransString is written with SaveString and read back
            // through its conversion from string.
            if (t == typeof(string)) s = new DelegateValueService<string>(v => v, v => v);
            else if (t == typeof(bool)) s = new DelegateValueService<bool>(v => v ? "true" : "false", v => bool.Parse(v));
            else if (t == typeof(int)) s = new DelegateValueService<int>(v => v.ToString(I), v => int.Parse(v, NumberStyles.Integer, I));
            else if (t == typeof(long)) s = new DelegateValueService<long>(v => v.ToString(I), v => long.Parse(v, NumberStyles.Integer, I));
            else if (t == typeof(double)) s = new DelegateValueService<double>(v => v.ToString("R", I), v => double.Parse(v, NumberStyles.Float, I));
            else if (t == typeof(TransString)) s = new DelegateValueService<TransString>(v => v == null ? null : v.SaveString(), v => v);
            else if (t.Assembly.GetName().Name.StartsWith("Presentation") || t.Assembly.GetName().Name == "WindowsBase")
                s = WpfValueServices.Get(t);
            // When no branch matched, or the WPF services returned null, s is null and the
            // reflection-based service is used instead.
            return (IValueService<T>)s ?? new ReflectionValueService<T>();
        }
    }

    /// <summary>
    /// Services of WPF structures, apart so that the others load without WPF.
    /// </summary>
    static class WpfValueServices
    {
        static readonly CultureInfo I = CultureInfo.InvariantCulture;

        public static object Get(Type t)
        {
            if (t == typeof(System.Windows.Point)) return new DelegateValueService<System.Windows.Point>(v => v.ToString(I), v => System.Windows.Point.Parse(v));
            if (t == typeof(System.Windows.Rect)) return new DelegateValueService<System.Windows.Rect>(v => v.ToString(I), v => System.Windows.Rect.Parse(v));
            if (t == typeof(System.Windows.Size)) return new DelegateValueService<System.Windows.Size>(v => v.ToString(I), v => System.Windows.Size.Parse(v));
            // Types other than Point, Rect and Size are tried against the media and GridLength
            // services next.
            return WpfPresentationValueServices.Get(t);
        }
    }

    static class WpfPresentationValueServices
    {
        static readonly CultureInfo I = CultureInfo.InvariantCulture;

        public static object Get(Type t)
        {
            // Colours are written in hex form such as "#FF102030"; ColorConverter reads that form
            // back.
            if (t == typeof(System.Windows.Media.Color)) return new DelegateValueService<System.Windows.Media.Color>(v => v.ToString(I), v => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(v));
            if (t == typeof(System.Windows.GridLength))
            {
                // One converter is shared by both delegates of this service; it handles invariant
                // texts such as "Auto", "2*" or "100".
                var c = new System.Windows.GridLengthConverter();
                return new DelegateValueService<System.Windows.GridLength>(v => c.ConvertToInvariantString(v), v => (System.Windows.GridLength)c.ConvertFromInvariantString(v));
            }
            // Null sends ValueServices.Get on to its reflection fallback.
            return null;
        }
    }
}
