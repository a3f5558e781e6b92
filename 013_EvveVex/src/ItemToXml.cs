/*
 * Converts item trees to XML elements and back. ToElement writes an item element with its comment
 * and string as attributes. A member becomes an attribute when it is a plain string; otherwise it
 * becomes a nested element tagged with a name attribute, while child items become nested elements
 * without one. XElem reverses this: known attributes fill the string, comment and name, other
 * attributes become string members, and nested elements become members or items depending on
 * whether they carry a name. Each throwing Parse, Load and Save has a bool variant that returns
 * the caught exception instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common;
using CommonLib;

namespace EvveVex
{
    public static class ItemToXml
    {
        /// <summary>
        /// These are the element and attribute names of the format. A member named value, comment
        /// or name would be read back as that attribute rather than as a member.
        /// </summary>
        public static readonly XName XNameItem = "item";
        public static readonly XName XNameStr = "value";
        public static readonly XName XNameComment = "comment";
        public static readonly XName XNameName = "name";

        public static XElement ToElement(this IItem item, XName name = null)
        {
            XElement e = new XElement(XNameItem);

            if (item.Comment != null)
                e.AddAttribute(XNameComment, item.Comment);

            if (item.Str != null)
                e.AddAttribute(XNameStr, item.Str);

            // A member with no members, no children and no comment is flattened to an attribute
            // named after it, and is left out entirely when its string is null. For example, a
            // member width with Str 10 becomes width="10".
            foreach (var m in item.GetMembers())
                if (m.Item.MembersCount + m.Item.ItemsCount > 0 || m.Item.Comment != null)
                    e.Add(ToElement(m.Item, m.Name.XName));
                else if (m.Item.Str != null)
                    e.AddAttribute(m.Name.XName, m.Item.Str);

            // The name attribute is set only for members, and XElem uses it to file the element as
            // a member rather than an item.
            if (name != null)
                e.AddAttribute(XNameName, name.LocalName);

            foreach (IItem t in item.GetItems())
                e.Add(ToElement(t));
            return e;
        }
        public static IEnumerable<XElement> ItemsToElements(this IItem item)
        {
            return item.GetItems().Select(t => t.ToElement());
        }

        public static string ToXmlString(this IItem item)
        {
            // A null item gives an empty string rather than null.
            return item == null ? "" : item.ToElement().ToString();
        }
        /// <summary>
        /// Only the children are written, each as its own element, with no enclosing element for
        /// the item itself.
        /// </summary>
        public static string ItemsToXmlString(this IItem item)
        {
            return item == null ? "" : XmlFragments.Format(item.ItemsToElements());
        }
        public static string SeqToXmlString<T>(this IEnumerable<T> list) where T : IItem
        {
            return list == null ? "" : XmlFragments.Format(list.Select(t => t.ToElement()));
        }

        public static ItemCarry Parse(string value)
        {
            return new XElem(XElement.Parse(value));
        }
        /// <summary>
        /// Reads a sequence of sibling elements. Each becomes a child item of the returned carry,
        /// which has no string or members of its own at the top level.
        /// </summary>
        public static ItemCarry ParseItems(string value)
        {
            return new XElem(XmlFragments.Parse(value, 0));
        }
        public static void Parse(IItem item, string value)
        {
            item.SetFrom(Parse(value));
        }
        public static void ParseItems(IItem item, string value)
        {
            item.SetFrom(ParseItems(value));
        }

        public static bool Parse(string value, out ItemCarry carry, out Exception exception)
        {
            exception = null;
            carry = null;
            try
            {
                carry = Parse(value);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool Parse(IItem item, string value, out Exception exception)
        {
            ItemCarry carry;
            if (!Parse(value, out carry, out exception))
                return false;

            item.SetFrom(carry);
            return true;
        }
        public static bool ParseItems(string value, out ItemCarry carry, out Exception exception)
        {
            exception = null;
            carry = null;
            try
            {
                carry = ParseItems(value);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool ParseItems(IItem item, string value, out Exception exception)
        {
            ItemCarry carry;
            if (!ParseItems(value, out carry, out exception))
                return false;

            item.SetFrom(carry);
            return true;
        }

        public static ItemCarry Load(string file)
        {
            return new XElem(XElement.Load(file));
        }
        public static ItemCarry LoadItems(string file)
        {
            return new XElem(XmlFragments.Load(file, 0));
        }

        /// <summary>
        /// Uses SetFromAndPreserveStr, whereas the bool Load overload below calls SetFrom.
        /// </summary>
        public static void Load(IItem item, string file)
        {
            item.SetFromAndPreserveStr(Load(file));
        }
        public static void LoadItems(IItem item, string file)
        {
            item.SetFromAndPreserveStr(LoadItems(file));
        }

        public static bool Load(string file, out ItemCarry carry, out Exception exception)
        {
            exception = null;
            carry = null;
            try
            {
                carry = Load(file);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }

        public static bool Load(IItem item, string file, out Exception exception)
        {
            ItemCarry carry;
            if (!Load(file, out carry, out exception))
                return false;

            item.SetFrom(carry);
            return true;
        }
        public static bool LoadItems(string file, out ItemCarry carry, out Exception exception)
        {
            exception = null;
            carry = null;
            try
            {
                carry = LoadItems(file);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }

        public static bool LoadItems(IItem item, string file, out Exception exception)
        {
            ItemCarry carry;
            if (!LoadItems(file, out carry, out exception))
                return false;

            // The item's current string is saved and restored around SetFrom, because an
            // items-only file carries no top-level string to copy.
            var s = item.Str;
            item.SetFrom(carry);
            item.Str = s;
            return true;
        }

        public static void Save(IItem item, string file)
        {
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                item.ToElement()).Save(file);
        }
        public static void SaveWriteThrough(IItem item, string file)
        {
            // The document is built in memory and handed to FileWriteThrough.Write as one buffer.
            // ms.Length bounds the bytes to write because GetBuffer can return an array larger
            // than the data.
            var ms = new MemoryStream();
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                item.ToElement()).Save(new StreamWriter(ms));
            FileWriteThrough.Write(file, ms.GetBuffer(), (int)ms.Length);
            ms.Close();
            ms.Dispose();
        }
        public static void SaveItems(IItem item, string file)
        {
            XmlFragments.Save(file, item.ItemsToElements());
        }

        public static bool Save(IItem item, string file, out Exception exception)
        {
            exception = null;
            try
            {
                Save(item, file);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool SaveItems(IItem item, string file, out Exception exception)
        {
            exception = null;
            try
            {
                SaveItems(item, file);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }

        private class XElem : ItemCarry
        {
            /// <summary>
            /// Holds the element's name attribute so that the enclosing element can file this carry
            /// as a member.
            /// </summary>
            public string Name;
            public XElem(XElement elem)
            {
                foreach (var at in elem.Attributes())
                {
                    // Attribute names are compared as XName, so a namespaced attribute with the
                    // local name value does not match XNameStr and becomes a member instead.
                    if (at.Name == XNameStr)
                        SetStr(at.Value);
                    else if (at.Name == XNameComment)
                        _Comment = at.Value;
                    else if (at.Name == XNameName)
                        Name = at.Value;
                    else
                        _Members.Add(at.Name, new ItemCarry(at.Value));
                }
                // Example: <item value="3"><item name="size" value="4"/><item/></item> yields Str
                // 3, a member size with Str 4, and one child item.
                foreach (var el in elem.Elements())
                {
                    var ie = new XElem(el);
                    if (ie.Name == null)
                        _Items.Add(ie);
                    else
                        _Members.Add(ie.Name, ie);
                }
            }
            /// <summary>
            /// Used for item sequences: every element becomes a child item, even one that carries a
            /// name attribute.
            /// </summary>
            public XElem(IEnumerable<XElement> elems)
            {
                foreach (var el in elems)
                    _Items.Add(new XElem(el));
            }
        }
    }
}
