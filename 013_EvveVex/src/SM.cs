/*
 * Builds text in one StringBuilder behind value-like syntax: Add, Sep and the + and - operators
 * append to the same instance and return it for chaining. Numbers are written with the invariant
 * culture, and implicit conversions let an SM stand where a string is expected.
 */
using System;
using System.Globalization;
using System.Text;

namespace EvveVex
{
    /// <summary>
    /// A string builder used as a value: SM.New + a + b appends, a - b appends with a space, and it
    /// converts to and from string.
    /// </summary>
    public class SM
    {
        readonly StringBuilder Builder = new StringBuilder();

        /// <summary>
        /// Each read returns a new, empty SM, so separate chains never share text.
        /// </summary>
        public static SM New { get { return new SM(); } }

        public static SM NL { get { return New.Add(Environment.NewLine); } }

        public int Length { get { return Builder.Length; } }

        public SM Add(string value)
        {
            Builder.Append(value);
            return this;
        }

        public SM Add(char value)
        {
            Builder.Append(value);
            return this;
        }

        public SM Add(int value)
        {
            Builder.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public SM Add(object value)
        {
            // IFormattable values such as double use the invariant culture, so 1.5 appends "1.5"
            // in any locale.
            if (value is IFormattable)
                Builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            else
                Builder.Append(value);
            return this;
        }

        /// <summary>
        /// Appends the separator only when something is already there.
        /// </summary>
        public SM Sep(string separator)
        {
            if (Builder.Length > 0) Builder.Append(separator);
            return this;
        }

        public override string ToString()
        {
            return Builder.ToString();
        }

        public static SM operator +(SM sm, object value)
        {
            // Appends to sm itself and returns it, so the left operand changes too.
            return sm.Add(value);
        }

        public static SM operator -(SM sm, object value)
        {
            return sm.Add(' ').Add(value);
        }

        public static implicit operator string(SM sm)
        {
            // A null SM converts to null, not to an empty string.
            return sm == null ? null : sm.ToString();
        }

        public static implicit operator SM(string value)
        {
            return New.Add(value);
        }
    }
}
