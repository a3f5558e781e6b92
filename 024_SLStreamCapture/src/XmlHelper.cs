using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace SLStreamCapture {
    /// <summary>
    /// Static helpers that read, copy and set XML element attributes.
    /// </summary>
    public class XmlHelper {
        /// <summary>
        /// Returns each direct element child named childName as its own XML string, joined with
        /// "\n". For example, two &lt;a&gt; children give "&lt;a .../&gt;\n&lt;a .../&gt;". Returns
        /// null when there is no match.
        /// </summary>
        public static string GetChildsXml(XmlNode node, string childName) {
            string rez = null;
            foreach (XmlNode childNode in node.ChildNodes) {
                // This name match is case-sensitive, unlike the attribute and element lookups
                // below, which ignore case.
                if (childNode.NodeType == XmlNodeType.Element && String.Compare(childNode.Name, childName) == 0) {
                    XmlDocument doc = new XmlDocument();
                    XmlNode elem = doc.AppendChild(doc.CreateElement(childNode.Name));
                    // Only attributes and element descendants are copied, so text, CDATA and
                    // comments are dropped.
                    CopyNode(doc, elem, childNode);

                    if (rez == null) {
                        rez = doc.InnerXml;
                    }
                    else {
                        rez += "\n" + doc.InnerXml;
                    }
                }
            }
            return rez;
        }

        public static string WriteToString(XmlDocument xmlDoc) {
            StringWriter sw = new StringWriter();
            xmlDoc.Save(sw);
            return sw.ToString();
        }

        /// <summary>
        /// Matches by name ignoring case, so setting "ID" overwrites an existing "id" and keeps its
        /// original spelling.
        /// </summary>
        public static void AppendAttribute(XmlDocument xmlDoc, XmlNode node, string name, string value) {
            XmlAttribute attr = GetAttributeByName(node, name);
            if (attr == null) {
                attr = node.Attributes.Append(xmlDoc.CreateAttribute(name));
            }
            attr.Value = value;
        }

        public static XmlAttribute GetAttributeByName(XmlNode node, string name) {
            foreach (XmlAttribute xmlAttr in node.Attributes) {
                if (String.Compare(xmlAttr.Name, name, true) == 0) {
                    return xmlAttr;
                }
            }
            return null;
        }

        public static XmlNode GetFirtsElementByName(XmlNodeList nodeList, string name) {
            foreach (XmlNode xmlNode in nodeList) {
                if (xmlNode.NodeType == XmlNodeType.Element && String.Compare(xmlNode.Name, name, true) == 0) {
                    return xmlNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a new copy of srcNode under dstParentNode. Non-element nodes are ignored, and
        /// text content is not copied.
        /// </summary>
        public static void AppendNode(XmlDocument dstDoc, XmlNode dstParentNode, XmlNode srcNode) {
            if (srcNode.NodeType != XmlNodeType.Element) {
                return;
            }

            XmlNode newDstNode = dstParentNode.AppendChild(dstDoc.CreateElement(srcNode.Name));

            foreach (XmlAttribute prop in srcNode.Attributes) {
                AppendAttribute(dstDoc, newDstNode, prop.Name, prop.Value);
            }

            foreach (XmlNode child in srcNode.ChildNodes) {
                if (child.NodeType == XmlNodeType.Element) {
                    AppendNode(dstDoc, newDstNode, child);
                }
            }
        }

        /// <summary>
        /// Unlike AppendNode, this fills the existing dstNode instead of creating a new one.
        /// </summary>
        public static void CopyNode(XmlDocument dstDoc, XmlNode dstNode, XmlNode srcNode) {
            if (srcNode.NodeType != XmlNodeType.Element || dstNode.NodeType != XmlNodeType.Element) {
                return;
            }

            foreach (XmlAttribute prop in srcNode.Attributes) {
                AppendAttribute(dstDoc, dstNode, prop.Name, prop.Value);
            }

            foreach (XmlNode child in srcNode.ChildNodes) {
                if (child.NodeType == XmlNodeType.Element) {
                    AppendNode(dstDoc, dstNode, child);
                }
            }
        }

        /// <summary>
        /// Returns false with value 0 when the attribute is missing (null access throws and is
        /// caught) or not a valid uint, e.g. "-1" or "abc".
        /// </summary>
        public static bool GetUintAttribute(XmlNode node, string name, out uint value) {
            value = 0;
            try {
                XmlAttribute attr = GetAttributeByName(node, name);
                value = Convert.ToUInt32(attr.Value);
                return true;
            }
            catch { }
            return false;
        }

        public static bool GetIntAttribute(XmlNode node, string name, out Int32 value) {
            value = 0;
            try {
                XmlAttribute attr = GetAttributeByName(node, name);
                value = Convert.ToInt32(attr.Value);
                return true;
            } catch { }
            return false;
        }

        /// <summary>
        /// Returns false with value "" when the attribute is missing.
        /// </summary>
        public static bool GetStringAttribute(XmlNode node, string name, out string value) {
            value = "";
            try {
                XmlAttribute attr = GetAttributeByName(node, name);
                value = attr.Value;
                return true;
            }
            catch {}
            return false;
        }
    }
}
