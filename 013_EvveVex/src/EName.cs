/*
 * Interns XML names by local name. Converting an XName returns the single EName kept for that
 * local name and creates it on first use, so names that differ only in namespace share the XName
 * registered first. A static list kept sorted with OCompare gives each EName its Order, and
 * Compare uses that Order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvveVex
{
    public sealed class EName
    {
        private EName(XName name, Int32 order) { _XName = name; _String = name.LocalName; Order = order; }
        private String _String;
        public String String { get { return _String; } }
        private XName _XName;
        public XName XName { get { return _XName; } }

        public static Int32 Compare(EName a, EName b) { return a.Order - b.Order; }
        public override int GetHashCode() { return _String.GetHashCode(); }
        private static EName AddString(XName value)
        {
            var str = value.LocalName;
            EName obj;
            if (Dictionary.TryGetValue(str, out obj)) return obj;
            Int32 index;
            List.BinarySearchFirstKey(str, (t, m) => StringExtensions.OCompare(t.String, m), out index);
            obj = new EName(value, index);
            Dictionary.Add(str, obj);
            List.Insert(index, obj);
            // Inserting shifts every later entry up by one, so each of those gets its Order reset
            // to its new position; earlier entries keep theirs.
            for (var i = List.Count - 1; i > index; i--) List[i].Order = i;
            return obj;
        }
        public static Dictionary<String, EName> Dictionary = new Dictionary<string, EName>();
        public static List<EName> List = new List<EName>();
        private Int32 Order;
        public static implicit operator String(EName value) { return value._String; }
        public static implicit operator XName(EName value) { return value._XName; }
        public static implicit operator EName(XName value) { return AddString(value); }
    }
}
