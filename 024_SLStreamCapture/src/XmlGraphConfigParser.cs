using System;
using System.Xml;
using SLStreamCapture.PropertyGrid;

namespace SLStreamCapture
{
    /// <summary>
    /// Reads and edits a graph configuration (the XML of SLGGraph.GetXmlConfiguration): the graph's
    /// name and the parameters of its capture device. The capture device is the graph's output
    /// device named dev (its DisplayName or FilterName, ignoring case and surrounding blanks), else
    /// its first output device: a capture graph has one, the file writer. Parameters are the
    /// device's Settings/Param elements, found by Name. The file name is the FileName parameter;
    /// the file template is kept in the FileTemplateType and FileTemplate parameters, added when
    /// missing. A configuration that doesn't parse or has no such device is handed back unchanged
    /// by the set methods, and the get methods give null.
    /// </summary>
    public static class XmlGraphConfigParser
    {
        const string FileNameParam = "FileName";
        const string FileTemplateTypeParam = "FileTemplateType";
        const string FileTemplateParam = "FileTemplate";

        public static string getDeviceFileName(string xml, string dev)
        {
            return getDeviceParam(xml, dev, FileNameParam);
        }

        public static string setDeviceFileName(string xml, string dev, string path)
        {
            return setDeviceParams(xml, dev, new string[] { FileNameParam }, new string[] { path });
        }

        public static void getDeviceFileTemplate(string xml, string dev, out int type, out string template)
        {
            template = getDeviceParam(xml, dev, FileTemplateParam);
            if (!Int32.TryParse(getDeviceParam(xml, dev, FileTemplateTypeParam), out type))
            {
                type = 0;
            }
        }

        public static string setDeviceFileTemplate(string xml, string dev, int type, string template)
        {
            return setDeviceParams(xml, dev, new string[] { FileTemplateTypeParam, FileTemplateParam },
                                   new string[] { type.ToString(), template });
        }

        public static string setGraphName(string xml, string name)
        {
            XmlDocument doc = load(xml);
            if (doc == null || doc.DocumentElement == null)
            {
                return xml;
            }
            doc.DocumentElement.SetAttribute("Name", name);
            return doc.DocumentElement.OuterXml;
        }

        public static string getDeviceParam(string xml, string dev, string paramName)
        {
            XmlElement param = findParam(findDevice(load(xml), dev), paramName, false);
            return param == null ? null : param.GetAttribute("Value");
        }

        /// <summary>
        /// The shown name of an enumerated parameter's value (its Enum child with that Value); a
        /// parameter without Enum children gives its value.
        /// </summary>
        public static string getDeviceEnumParamValue(string xml, string dev, string paramName)
        {
            XmlElement param = findParam(findDevice(load(xml), dev), paramName, false);
            if (param == null)
            {
                return null;
            }
            EnumType type = EnumType.Create(param);
            return type == null ? param.GetAttribute("Value") : type.GetTextByValue(param.GetAttribute("Value"));
        }

        static string setDeviceParams(string xml, string dev, string[] names, string[] values)
        {
            XmlDocument doc = load(xml);
            XmlElement device = findDevice(doc, dev);
            if (device == null)
            {
                return xml;
            }
            for (int i = 0; i < names.Length; i++)
            {
                findParam(device, names[i], true).SetAttribute("Value", values[i] ?? String.Empty);
            }
            return doc.DocumentElement.OuterXml;
        }

        static XmlDocument load(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static XmlElement findDevice(XmlDocument doc, string dev)
        {
            if (doc == null || doc.DocumentElement == null)
            {
                return null;
            }
            XmlElement first = null;
            string name = (dev ?? String.Empty).Trim();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement device = node as XmlElement;
                if (device == null || device.Name != "OutputDevice")
                {
                    continue;
                }
                if (String.Compare(device.GetAttribute("DisplayName").Trim(), name, true) == 0 ||
                    String.Compare(device.GetAttribute("FilterName").Trim(), name, true) == 0)
                {
                    return device;
                }
                if (first == null)
                {
                    first = device;
                }
            }
            return first;
        }

        static XmlElement findParam(XmlElement device, string name, bool create)
        {
            if (device == null)
            {
                return null;
            }
            foreach (XmlNode node in device.SelectNodes("Settings/Param"))
            {
                XmlElement param = (XmlElement)node;
                if (String.Compare(param.GetAttribute("Name"), name, true) == 0)
                {
                    return param;
                }
            }
            if (!create)
            {
                return null;
            }
            XmlNode settings = device.SelectSingleNode("Settings") ?? device.AppendChild(device.OwnerDocument.CreateElement("Settings"));
            XmlElement added = device.OwnerDocument.CreateElement("Param");
            added.SetAttribute("ParamID", name);
            added.SetAttribute("Name", name);
            return (XmlElement)settings.AppendChild(added);
        }
    }
}
