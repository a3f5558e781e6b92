/*
 * Static helpers over System.Xml: reading typed attributes with a success flag instead of
 * exceptions, copying elements between documents, serializing, comparing element trees, and
 * writing or reading an Error element in a reply. GetAttributeByName matches names ignoring case,
 * and AppendAttribute and the typed readers go through it. Copies keep only elements and
 * attributes, so text, comments and CDATA in the source are dropped.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace SLStreamCapture {
    public class XmlHelper {
        /// <summary>
        /// Rebuilds each direct child named exactly childName (case-sensitive) in its own document
        /// and serializes it, joining the results with newlines. Returns null when no child
        /// matches. Example: two matching children give two element strings separated by a newline,
        /// without any text they held.
        /// </summary>
        public static string GetChildsXml(XmlNode node, string childName) {
            string rez = null;
            foreach (XmlNode childNode in node.ChildNodes) {
                if (childNode.NodeType == XmlNodeType.Element && String.Compare(childNode.Name, childName) == 0) {
                    XmlDocument doc = new XmlDocument();
                    // The root is created empty, and CopyNode fills in its attributes and child
                    // elements from the source.
                    XmlNode elem = doc.AppendChild(doc.CreateElement(childNode.Name));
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

        /// <summary>
        /// Returns what XmlDocument.Save writes to an in-memory StringWriter.
        /// </summary>
        public static string WriteToString(XmlDocument xmlDoc) {
            StringWriter sw = new StringWriter();
            xmlDoc.Save(sw);
            return sw.ToString();
        }

        public static void AppendAttribute(XmlDocument xmlDoc, XmlNode node, string name, string value) {
            XmlAttribute attr = GetAttributeByName(node, name);
            // Example: node has ID="1"; setting "id" to "2" finds ID ignoring case and changes it
            // to ID="2" instead of adding a second attribute.
            if (attr == null) {
                attr = node.Attributes.Append(xmlDoc.CreateAttribute(name));
            }
            attr.Value = value;
        }

        public static XmlAttribute GetAttributeByName(XmlNode node, string name) {
            // Returns the first attribute whose name matches ignoring case, or null. Attributes is
            // null for non-element nodes such as text, and the foreach then throws.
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

        public static void AppendNode(XmlDocument dstDoc, XmlNode dstParentNode, XmlNode srcNode) {
            if (srcNode.NodeType != XmlNodeType.Element) {
                return;
            }

            // A new element is always created under dstParentNode, so repeated calls append copies
            // instead of merging.
            XmlNode newDstNode = dstParentNode.AppendChild(dstDoc.CreateElement(srcNode.Name));

            foreach (XmlAttribute prop in srcNode.Attributes) {
                AppendAttribute(dstDoc, newDstNode, prop.Name, prop.Value);
            }

            // Recursion copies the whole element subtree; only element children are followed.
            foreach (XmlNode child in srcNode.ChildNodes) {
                if (child.NodeType == XmlNodeType.Element) {
                    AppendNode(dstDoc, newDstNode, child);
                }
            }
        }

        /// <summary>
        /// Fills an existing element instead of creating one. Source attributes overwrite those on
        /// dstNode with the same name ignoring case, other attributes stay, and source child
        /// elements are appended after any children dstNode already has.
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
        /// Returns false with value 0 when the attribute is missing (attr is null, so reading Value
        /// throws) or its text is not a valid UInt32, such as "-1". Convert parses with the current
        /// culture.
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

        /// <summary>
        /// Same pattern for Int32; out-of-range text such as "3000000000" also returns false.
        /// </summary>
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
        /// Fails only when the attribute is missing or the node has no attribute collection, and
        /// value is then "".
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

        public static void AppendAttribute(XmlNode node, string name, string value) {
            // node must belong to a document, because OwnerDocument creates the attribute.
            AppendAttribute(node.OwnerDocument, node, name, value);
        }

        /// <summary>
        /// The same search as GetFirtsElementByName(nodeList, name), with the name first.
        /// </summary>
        public static XmlNode GetFirtsElementByName(string name, XmlNodeList nodeList) {
            return GetFirtsElementByName(nodeList, name);
        }

        public static void CopyNode(XmlNode dstNode, XmlNode srcNode) {
            // dstNode must belong to a document, because its OwnerDocument creates the copied
            // nodes.
            CopyNode(dstNode.OwnerDocument, dstNode, srcNode);
        }

        /// <summary>
        /// Same pattern for UInt64; negative text returns false.
        /// </summary>
        public static bool GetUlongAttribute(XmlNode node, string name, out ulong value) {
            value = 0;
            try {
                XmlAttribute attr = GetAttributeByName(node, name);
                value = Convert.ToUInt64(attr.Value);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Compares two element lists, ignoring non-element nodes, attribute order and the order of
        /// elements named in keyAttrs (pairs of element name and the attribute that identifies it);
        /// other elements are compared by position. Attribute names and values are compared
        /// exactly.
        /// </summary>
        public static bool CompareXml(XmlNodeList nodes1, XmlNodeList nodes2, string[][] keyAttrs) {
            // Non-element nodes are dropped first, so whitespace or comments never change the
            // count or the positions.
            System.Collections.Generic.List<XmlNode> list1 = Elements(nodes1), list2 = Elements(nodes2);
            if (list1.Count != list2.Count) {
                return false;
            }
            for (int i = 0; i < list1.Count; i++) {
                XmlNode node1 = list1[i];
                XmlNode node2 = list2[i];
                string key = null;
                // There is no break, so if keyAttrs lists an element name twice, the last pair's
                // attribute is used.
                foreach (string[] pair in keyAttrs) {
                    if (pair[0] == node1.Name) {
                        key = pair[1];
                    }
                }
                // node2 becomes the first element in list2 with the same name and an equal key
                // value. If node1 lacks the key, node2 stays null and the lists differ. Example
                // with keyAttrs {{"Item","Id"}}: <Item Id="2"/><Item Id="1"/> equals the reverse
                // order.
                if (key != null) {
                    XmlAttribute keyAttr = GetAttributeByName(node1, key);
                    node2 = null;
                    foreach (XmlNode candidate in list2) {
                        XmlAttribute candidateAttr = GetAttributeByName(candidate, key);
                        if (candidate.Name == node1.Name && keyAttr != null && candidateAttr != null && candidateAttr.Value == keyAttr.Value) {
                            node2 = candidate;
                            break;
                        }
                    }
                }
                // The attribute counts must match, and each attribute is then looked up by its
                // exact name, so case matters here, unlike in GetAttributeByName.
                if (node2 == null || node1.Name != node2.Name || node1.Attributes.Count != node2.Attributes.Count) {
                    return false;
                }
                foreach (XmlAttribute attr in node1.Attributes) {
                    XmlAttribute attr2 = node2.Attributes[attr.Name];
                    if (attr2 == null || attr2.Value != attr.Value) {
                        return false;
                    }
                }
                // Children are compared with the same keyAttrs, all the way down the tree.
                if (!CompareXml(node1.ChildNodes, node2.ChildNodes, keyAttrs)) {
                    return false;
                }
            }
            return true;
        }

        private static System.Collections.Generic.List<XmlNode> Elements(XmlNodeList nodes) {
            System.Collections.Generic.List<XmlNode> list = new System.Collections.Generic.List<XmlNode>();
            foreach (XmlNode node in nodes) {
                if (node.NodeType == XmlNodeType.Element) {
                    list.Add(node);
                }
            }
            return list;
        }

        /// <summary>
        /// Appends &lt;Error Code="code" Description="description"/&gt; under node (the
        /// &lt;Result&gt; element of a reply).
        /// </summary>
        public static void AddErrorDescription(XmlNode node, int code, string description) {
            // OwnerDocument is null for an XmlDocument itself, so node must be an element inside a
            // document.
            XmlNode error = node.AppendChild(node.OwnerDocument.CreateElement("Error"));
            AppendAttribute(error, "Code", code.ToString());
            AppendAttribute(error, "Description", description);
        }

        /// <summary>
        /// Reads the first &lt;Error Code Description/&gt; element anywhere in the reply; returns
        /// false with code 0 and an empty description when there is none or the reply is not XML.
        /// </summary>
        public static bool GetErrorDescription(string result, out int code, out string description) {
            code = 0;
            description = "";
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                // The node list's indexer returns null rather than throwing when no Error element
                // exists, which the next check relies on. Text that is not XML makes LoadXml
                // throw, and that lands in the catch.
                XmlNode error = doc.GetElementsByTagName("Error")[0];
                if (error == null) {
                    return false;
                }
                // A missing or non-numeric Code still returns true with code 0, and a missing
                // Description leaves description as "".
                GetIntAttribute(error, "Code", out code);
                GetStringAttribute(error, "Description", out description);
                return true;
            }
            catch { }
            return false;
        }
    }
}
