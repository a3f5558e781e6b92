/*
 * Turns an XML fragment of parameter sections into categories of editable properties for a
 * property grid, and writes edited values back into the same XML. The constructor wraps the
 * fragment in a Root element and keeps the parsed document. It makes one ObjectCategory for each
 * section element that has an Id, and one ObjectProperty for each complete Param child. As an
 * ICustomTypeDescriptor, the collection shows the properties of all its categories as one flat
 * list of descriptors. GetXml later walks the categories, writes each property value into its
 * Param's Value attribute, and returns the updated sections as one string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;

namespace SLStreamCapture.PropertyGrid
{
    class ObjectClass : System.Collections.CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// The parsed document is kept for GetXml, which updates it in place.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// The first property created, reported to the grid as its default property.
        /// </summary>
        private ObjectProperty defaultProperty;
        /// <summary>
        /// Element name that marks a section, matched case-insensitively both here and in GetXml.
        /// </summary>
        private string _sectionTag;

        /// <summary>
        /// Sections without an Id, and Params without ParamID, Name or Value, are skipped. Any
        /// exception, such as malformed XML, is swallowed and keeps the categories built so far. If
        /// LoadXml fails, the document stays empty and GetXml later returns null.
        /// </summary>
        public ObjectClass(string xmlString, string sectionTag, bool isReadOnly)
        {
            _sectionTag = sectionTag;

            xmlDoc = new XmlDocument();
            defaultProperty = null;
            // Running count of accepted sections; it is prefixed to the label passed to each
            // property.
            int Id = 0;
            try
            {
                // Wrapping lets a fragment with several top-level elements, such as two sibling
                // sections, parse as one document.
                xmlDoc.LoadXml("<Root>" + xmlString + "</Root>");
                XmlNode rootNode = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Root");

                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && string.Compare(node.Name, _sectionTag, true) == 0)
                    {
                        XmlAttribute attr = XmlHelper.GetAttributeByName(node, "Id");
                        if (attr != null)
                        {
                            XmlAttribute attrName = XmlHelper.GetAttributeByName(node, "Name");
                            ObjectCategory objCat = null;
                            if (attrName != null)
                            {
                                objCat = new ObjectCategory(attr.Value, attrName.Value);
                            }
                            else
                            {
                                objCat = new ObjectCategory(attr.Value, "");
                            }
                            // Incremented before the section's properties are built, so the first
                            // section's properties get the label "1 " plus its Text and the second
                            // section's get "2 " plus its Text; sections with equal Text still get
                            // distinct labels.
                            Id++;
                            Add(objCat);

                            foreach (XmlNode nodeChild in node.ChildNodes)
                            {
                                if (nodeChild.NodeType == XmlNodeType.Element && string.Compare(nodeChild.Name, "Param", true) == 0)
                                {
                                    attr = XmlHelper.GetAttributeByName(nodeChild, "ParamID");
                                    if (attr != null)
                                    {
                                        XmlAttribute attrName1 = XmlHelper.GetAttributeByName(nodeChild, "Name");
                                        XmlAttribute attrVal = XmlHelper.GetAttributeByName(nodeChild, "Value");
                                        XmlAttribute attrInfo = XmlHelper.GetAttributeByName(nodeChild, "Info");

                                        if (attrName1 != null && attrVal != null)
                                        {
                                            string valueVar = attrVal.Value;
                                            // When the Param describes an enumeration, the raw
                                            // stored value is shown as its display text; GetXml
                                            // turns it back into the raw value through
                                            // GetValueByName.
                                            EnumType enumType = EnumType.Create(nodeChild);
                                            if (enumType != null)
                                            {
                                                valueVar = enumType.GetTextByValue(valueVar);
                                            }

                                            ObjectProperty prop = null;
                                            if (attrInfo == null)
                                            {
                                                // Without an Info attribute the property gets an
                                                // empty info string.
                                                prop = new ObjectProperty(attr.Value, attrName1.Value, valueVar, enumType, "", Id.ToString() + " " + objCat.Text, isReadOnly, true);
                                            }
                                            else
                                            {
                                                prop = new ObjectProperty(attr.Value, attrName1.Value, valueVar, enumType, attrInfo.Value, Id.ToString() + " " + objCat.Text, isReadOnly, true);
                                            }

                                            objCat.Add(prop);
                                            if (defaultProperty == null)
                                            {
                                                defaultProperty = prop;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
         
        /// <summary>
        /// Accepts only ObjectCategory, which the typed indexer relies on.
        /// </summary>
        public void Add(ObjectCategory Value)
        {
            this.List.Add((object)Value);
        }

        /// <summary>
        /// The getter returns null for an item that is not an ObjectCategory; the setter does not
        /// check the type.
        /// </summary>
        public ObjectCategory this[int index]
        {
            get { return this.List[index] as ObjectCategory; }
            set { this.List[index] = value; }
        }

        /// <summary>
        /// Walks the categories in order and, for each one, the first section element whose Id
        /// equals the category's Id (ordinal, case-sensitive). For each property, the first Param
        /// with a matching ParamID (case-insensitive) gets its Value attribute written. Returns the
        /// joined sections, an empty string when there are no categories, or null when Root is
        /// missing or anything throws. The stored document is changed in place, so a later call
        /// starts from the values written by an earlier one.
        /// </summary>
        public string GetXml()
        {
            try
            {
                XmlNode rootNode = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Root");
                if (rootNode == null)
                {
                    return null;
                }

                string result = "";
                for (int i = 0; i < Count; i++)
                {
                    ObjectCategory objCat = this[i];

                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element && string.Compare(node.Name, _sectionTag, true) == 0)
                        {
                            XmlAttribute attr = XmlHelper.GetAttributeByName(node, "Id");

                            if (attr != null && (objCat.Id != attr.Value))
                            {
                                continue;
                            }
                            if (attr == null && objCat.Id != null)
                            {
                                continue;
                            }

                            for (int j = 0; j < objCat.Count; j++)
                            {
                                ObjectProperty prop = objCat[j];

                                foreach (XmlNode nodeChild in node.ChildNodes)
                                {
                                    if (nodeChild.NodeType == XmlNodeType.Element && string.Compare(nodeChild.Name, "Param", true) == 0)
                                    {
                                        attr = XmlHelper.GetAttributeByName(nodeChild, "ParamID");
                                        if (attr != null)
                                        {
                                            if (string.Compare(attr.Value, prop.Id, true) == 0)
                                            {
                                                if (prop.Type == null)
                                                {
                                                    XmlHelper.AppendAttribute(xmlDoc, nodeChild, "Value", prop.Value as string);
                                                    // Only the first matching Param is updated for each
                                                    // property.
                                                    break;
                                                }
                                                else
                                                {
                                                    XmlHelper.AppendAttribute(xmlDoc, nodeChild, "Value", prop.Type.GetValueByName(prop.Value as string));
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Each matched section is serialized through a fresh document whose
                            // root element is named after the section tag and filled by
                            // XmlHelper.CopyNode from the section node; its markup is appended to
                            // the result.
                            XmlDocument tmpParamXmlDoc = new XmlDocument();
                            XmlNode tmpParamXmlNode = tmpParamXmlDoc.AppendChild(tmpParamXmlDoc.CreateElement(_sectionTag));
                            XmlHelper.CopyNode(tmpParamXmlDoc, tmpParamXmlNode, node);
                            result += tmpParamXmlDoc.InnerXml;

                            // Stops at the first section matching this category, so duplicate Ids
                            // yield only one section.
                            break;
                        }
                    }
                }

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region ICustomTypeDescriptor Members
        
        /// <summary>
        /// These delegating members pass true for noCustomTypeDesc, so TypeDescriptor gives its
        /// standard answer instead of calling back into this descriptor, which would recurse.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// Wraps the first parsed property, or returns null when no property was parsed.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            if (defaultProperty == null)
            {
                return null;
            }
            return new ObjectPropertyDescriptor(defaultProperty, null);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Flattens the categories in order and hands the attributes to each descriptor instead of
        /// filtering the list by them. Two categories with 3 and 2 properties give 5 descriptors.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> propList = new List<PropertyDescriptor>();
            for (int i = 0; i < Count; i++)
            {
                ObjectCategory currObj = this[i];
                for (int j = 0; j < currObj.Count; j++)
                {
                    ObjectProperty prop = currObj[j];
                    propList.Add(new ObjectPropertyDescriptor(prop, attributes));
                }
            }

            return new PropertyDescriptorCollection(propList.ToArray());
        }

        /// <summary>
        /// The same list, with no attributes passed on.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// The collection itself is the owner of every descriptor it returns.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }
}
