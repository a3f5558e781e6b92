/*
 * Models enumeration types read from XML. EnumType.Create collects each child element named "Enum"
 * into an EnumValue, which holds that element's Name and Value attributes, and it returns null
 * when there are none. Lookups map a name to its value or a value to its name by linear search and
 * return an empty string when nothing matches. Save writes each value back as an "Enum" child
 * element with the same two attributes, so Save and Create round-trip the list in order.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

namespace SLStreamCapture.PropertyGrid
{
    /// <summary>
    /// Значение перечисления
    /// </summary>
    internal class EnumValue
    {
        string name;
        string value;

        public EnumValue(XmlNode xmlEnum)
        {
            name = XmlHelper.GetAttributeByName(xmlEnum, "Name").Value;
            value = XmlHelper.GetAttributeByName(xmlEnum, "Value").Value;
        }
        /// <summary>
        /// Визуальное имя
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// Значение
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }
        }

        #region More working with XML

        /// <summary>
        /// Сохранить на диск
        /// </summary>
        internal void Save(XmlDocument xmlDoc, XmlNode xmlEnum)
        {
            // The attribute names match those read in the constructor, so a saved element loads
            // back into an equal EnumValue.
            XmlHelper.AppendAttribute(xmlDoc, xmlEnum, "Name", name);
            XmlHelper.AppendAttribute(xmlDoc, xmlEnum, "Value", value);
        }
        #endregion
    }
    /// <summary>
    /// Тип перечисления с возможными значениями
    /// </summary>
    internal class EnumType
    {
        string name;
        List<EnumValue> values;

        /// <summary>
        /// Конструктор
        /// </summary>
        private EnumType()
        {
            // The name starts as an empty string and nothing here assigns it, so Name returns ""
            // for types built by Create.
            name = "";
            values = new List<EnumValue>();
        }

        # region More working with XML
        /// <summary>
        /// Создать и загрузить из Xml тип перечисления с возможными значениями
        /// </summary>
        public static EnumType Create(XmlNode xmlType)
        {
            EnumType type = new EnumType();

            foreach (XmlNode node in xmlType.ChildNodes)
            {
                // Comments, text and whitespace children are skipped. The tag match ignores case,
                // so "enum" and "ENUM" elements are both taken.
                if (node.NodeType == XmlNodeType.Element && String.Compare(node.Name, "Enum", true) == 0)
                {
                    type.values.Add(new EnumValue(node));
                }
            }
            // A type element with no Enum children gives null instead of an empty type, so callers
            // must check the result before use.
            if (type.values.Count < 1)
            {
                return null;
            }
            return type;
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// Сохранить на диск
        /// </summary>
        public void Save(XmlDocument xmlDoc, XmlElement xmlType)
        {
            XmlNode xmlEnum;

            foreach (EnumValue v in values)
            {
                // One "Enum" element is appended per value in list order.
                xmlEnum = xmlType.AppendChild(xmlDoc.CreateElement("Enum"));
                v.Save(xmlDoc, xmlEnum);
            }
        }
        #endregion

        #region Values Accessors
        /// <summary>
        /// Получить значение по имени
        /// </summary>
        public string GetValueByName(string name)
        {
            foreach (EnumValue v in values)
            {
                // Name lookup ignores case, so "red" finds a value named "Red". With duplicate
                // names, the first one wins.
                if (String.Compare(v.Name, name, true) == 0)
                {
                    return v.Value;
                }
            }
            // An empty string means no match. It cannot be told apart from a value that is itself
            // empty.
            return "";
        }
        /// <summary>
        /// Найти имя для указанного значения
        /// </summary>
        public string GetTextByValue(string value)
        {
            foreach (EnumValue v in values)
            {
                // Value lookup is case-sensitive, unlike name lookup: "1a" does not match a stored
                // "1A".
                if (String.Compare(v.Value, value, false) == 0)
                {
                    return v.Name;
                }
            }
            return "";
        }
        /// <summary>
        /// Список все заданных значений
        /// </summary>
        public List<EnumValue> Values
        {
            get
            {
                return values;
            }
        }

        #endregion

        #region Other
        /// <summary>
        /// Получить имена всех возможных значений
        /// </summary>
        internal string[] GetTextArray()
        {
            // Names come out in the same order as Values, so index i in the array belongs to
            // Values[i].
            List<string> l = new List<string>();
            foreach (EnumValue v in values)
            {
                l.Add(v.Name);
            }
            return l.ToArray();
        }
        #endregion
    }
}
