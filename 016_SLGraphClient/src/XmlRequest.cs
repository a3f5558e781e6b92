using System;
using System.Globalization;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// Builds the object and request strings sent to the scheduler and reads its results.
    /// </summary>
    internal static class XmlRequest
    {
        /// <summary>
        /// A document holding one element with the given attributes, passed as name/value pairs;
        /// pairs with a null value are left out.
        /// </summary>
        internal static XmlDocument Create(string element, params string[] attributes)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode node = xmlDoc.AppendChild(xmlDoc.CreateElement(element));
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                if (attributes[i + 1] != null)
                    XmlHelper.AppendAttribute(node, attributes[i], attributes[i + 1]);
            }
            return xmlDoc;
        }

        internal static string Build(string element, params string[] attributes)
        {
            return XmlHelper.WriteToString(Create(element, attributes));
        }

        /// <summary>
        /// &lt;Request Request="name" .../&gt; with the given attributes.
        /// </summary>
        internal static XmlDocument CreateRequest(string request, params string[] attributes)
        {
            XmlDocument xmlDoc = Create(XmlTags.Request, attributes);
            XmlHelper.AppendAttribute(xmlDoc.DocumentElement, XmlTags.Request, request);
            return xmlDoc;
        }

        internal static string BuildRequest(string request, params string[] attributes)
        {
            return XmlHelper.WriteToString(CreateRequest(request, attributes));
        }

        /// <summary>
        /// Appends the root element of an XML text (a device's Settings, a graph) under node.
        /// Empty text appends nothing.
        /// </summary>
        internal static void AppendXml(XmlNode node, string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml("<Root>" + xml + "</Root>");
            foreach (XmlNode child in xmlDoc.DocumentElement.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    node.AppendChild(node.OwnerDocument.ImportNode(child, true));
            }
        }

        /// <summary>
        /// The Result element of a result string; an empty Result when the string holds none.
        /// </summary>
        internal static XmlNode GetResult(string result)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                if (!String.IsNullOrEmpty(result))
                {
                    xmlDoc.LoadXml(result);
                    XmlNode xmlResult = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, XmlTags.Result);
                    if (xmlResult != null)
                        return xmlResult;
                }
            }
            catch (XmlException)
            {
            }
            xmlDoc = new XmlDocument();
            return xmlDoc.AppendChild(xmlDoc.CreateElement(XmlTags.Result));
        }

        /// <summary>
        /// Sends a request for obj; the Result element, or null when refused (errorInfo then holds
        /// why).
        /// </summary>
        internal static XmlNode Send(SLGScheduler scheduler, string obj, XmlDocument request, ErrorInfo errorInfo)
        {
            errorInfo.Clear();
            string result;
            if (!scheduler.ProcessRequest(obj, XmlHelper.WriteToString(request), out result, errorInfo))
                return null;
            return GetResult(result);
        }

        internal static string GetString(XmlNode node, string name)
        {
            XmlAttribute attr = XmlHelper.GetAttributeByName(node, name);
            return attr == null ? null : attr.Value;
        }

        internal static DateTime GetTime(XmlNode node, string name)
        {
            string value = GetString(node, name);
            if (String.IsNullOrEmpty(value))
                return DateTime.MinValue;
            return DateTime.FromBinary(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// DateTime.ToBinary in invariant culture, the form the scheduler reads; MinValue (unset)
        /// gives null, so the attribute is left out.
        /// </summary>
        internal static string TimeToString(DateTime time)
        {
            if (time == DateTime.MinValue)
                return null;
            return time.ToBinary().ToString(CultureInfo.InvariantCulture);
        }

        internal static bool IsElement(XmlNode node, string name)
        {
            return node.NodeType == XmlNodeType.Element && String.Compare(node.Name, name, true) == 0;
        }
    }
}
