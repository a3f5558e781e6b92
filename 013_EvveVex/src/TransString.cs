using System;
using System.Linq;

namespace EvveVex
{
    /// <summary>
    /// A text that can be translated. A literal "#text" is translatable under the key "text" with
    /// "text" as its default; any other string is shown as it is. A translatable string that is
    /// reported as a static field (or by WPFTranslation) is registered as a use in the translation
    /// dictionary and then shows that use's translation. Results of Format, ConCat, JoinLines and
    /// TSM are built again from their parts on every read, so they follow the current language.
    /// </summary>
    public class TransString : IStaticFieldNotify
    {
        public const char TransMark = '#';

        readonly string _Key;        // null: not translatable
        readonly string _Default;
        readonly Func<string> _Make; // computed text
        EvveVex.Translation.UseEntry _Use;

        TransString(string key, string def)
        {
            _Key = key;
            _Default = def;
        }

        TransString(Func<string> make)
        {
            _Make = make;
        }

        public static readonly TransString None = Untranslatable("");

        public string Key { get { return _Key; } }

        /// <summary>
        /// The untranslated text.
        /// </summary>
        public string Default { get { return _Make != null ? _Make() : _Default; } }

        /// <summary>
        /// The text in the current language: the registered use's translation, else the
        /// dictionary's translation of the key, else the default.
        /// </summary>
        public string Translation
        {
            get
            {
                if (_Make != null) return _Make();
                if (_Key == null) return _Default;
                if (_Use != null) return _Use.Translation.Str ?? _Default;
                EvveVex.Translation.TransEntry entry;
                if (EvveVex.Translation.Dictionary.Dictionary.TryGetValue(_Key, out entry) && entry.Translated)
                    return entry.Translation ?? _Default;
                return _Default;
            }
        }

        public void StaticFieldNotify(string assembly, string type, string name)
        {
            if (_Key == null) return;
            _Use = EvveVex.Translation.Dictionary.GetEntry(_Key).GetUsage(assembly, type, name, _Default);
        }

        public static TransString Translatable(string key, string def)
        {
            return new TransString(key, def);
        }

        public static TransString Untranslatable(string value)
        {
            return new TransString(null, value);
        }

        public static TransString Format(TransString format, params TransString[] args)
        {
            return new TransString(() => string.Format(Text(format), args.Select(Text).ToArray()));
        }

        /// <summary>
        /// This text as the format, filled with args; TransString args are used translated.
        /// </summary>
        public TransString Format(params object[] args)
        {
            return new TransString(() => string.Format(Translation, args.Select(t => t is TransString ? (object)Text((TransString)t) : t).ToArray()));
        }

        public static TransString ConCat(params TransString[] parts)
        {
            return new TransString(() => string.Concat(parts.Select(Text)));
        }

        /// <summary>
        /// The non-empty parts, one per line.
        /// </summary>
        public static TransString JoinLines(params TransString[] lines)
        {
            return new TransString(() => string.Join("\n", lines.Select(Text).Where(t => !t.IsEmpty())));
        }

        static string Text(TransString value)
        {
            return value == null ? null : value.Translation;
        }

        public override string ToString()
        {
            return Translation;
        }

        public static implicit operator TransString(string value)
        {
            if (value == null) return null;
            if (value.Length > 0 && value[0] == TransMark)
            {
                var text = value.Substring(1);
                return new TransString(text, text);
            }
            return new TransString(null, value);
        }

        public static implicit operator string(TransString value)
        {
            return value == null ? null : value.Translation;
        }

        public static TransString operator +(TransString a, TransString b)
        {
            return ConCat(a, b);
        }

        public static bool operator ==(TransString a, TransString b)
        {
            if ((object)a == null || (object)b == null) return (object)a == (object)b;
            return a.Translation == b.Translation;
        }

        public static bool operator !=(TransString a, TransString b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var s = obj as string;
            if (s != null) return Translation == s;
            var t = obj as TransString;
            return (object)t != null && this == t;
        }

        public override int GetHashCode()
        {
            var t = Translation;
            return t == null ? 0 : t.GetHashCode();
        }

        /// <summary>
        /// The saved form: "#text" for a plain translatable literal, else the current text.
        /// </summary>
        public string SaveString()
        {
            if (_Make == null && _Key != null && _Key == _Default) return TransMark + _Key;
            return Translation;
        }
    }

    /// <summary>
    /// Builds a TransString from parts: TSM.New + a + TSM.NL + b.
    /// </summary>
    public class TSM
    {
        readonly System.Collections.Generic.List<TransString> Parts = new System.Collections.Generic.List<TransString>();

        public static TSM New { get { return new TSM(); } }

        public static TSM NL { get { return New + TransString.Untranslatable("\n"); } }

        public static TSM operator +(TSM sm, TransString value)
        {
            sm.Parts.Add(value);
            return sm;
        }

        public static implicit operator TransString(TSM sm)
        {
            return sm == null ? null : TransString.ConCat(sm.Parts.ToArray());
        }

        public override string ToString()
        {
            return ((TransString)this).Translation;
        }
    }
}
