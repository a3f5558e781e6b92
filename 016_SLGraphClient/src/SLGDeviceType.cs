/*
 * Describes one kind of device read from a server's device list element: display name, filter
 * name, type, subtype and default configuration. SLGGraph and SLGDevice use AppendTo to write the
 * type into request elements, and IsSameType compares two kinds the way the wrapper matches
 * devices.
 */
using System;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A kind of device a server offers (a filter with its type and subtype), with its default
    /// configuration.
    /// </summary>
    [System.Runtime.InteropServices.Guid("43C76C92-1FE3-46E9-A44C-AA640A178256")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGDeviceType")]
    public class SLGDeviceType
    {
        string _displayName;
        string _filterName;
        string _deviceType;
        string _deviceSubtype;
        string _configuration;

        internal SLGDeviceType(XmlNode xmlDevice)
        {
            _displayName = XmlRequest.GetString(xmlDevice, XmlTags.DisplayName);
            _filterName = XmlRequest.GetString(xmlDevice, XmlTags.FilterName);
            _deviceType = XmlRequest.GetString(xmlDevice, XmlTags.TypeDevice);
            _deviceSubtype = XmlRequest.GetString(xmlDevice, XmlTags.SubtypeDevice);
            // The default configuration is the XML that XmlHelper.GetChildsXml takes from the
            // Settings child; the other four fields are plain values of the element.
            _configuration = XmlHelper.GetChildsXml(xmlDevice, XmlTags.Settings);
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string FilterName
        {
            get { return _filterName; }
        }

        // the device type number as text, e.g. "7"
        public string DeviceType
        {
            get { return _deviceType; }
        }

        public string DeviceSubtype
        {
            get { return _deviceSubtype; }
        }

        public int GetConfiguration(out string defaultConfiguration)
        {
            defaultConfiguration = _configuration;
            return SLGErrorCodes.S_OK;
        }

        // an empty subtype matches any subtype, as the wrapper matches devices
        internal bool IsSameType(SLGDeviceType other)
        {
            // The subtype test looks at other's subtype only: with this subtype "2" and other's
            // subtype empty the types match, with "2" against "3" they don't. Filter name and type
            // must always be equal.
            return _filterName == other._filterName && _deviceType == other._deviceType &&
                (String.IsNullOrEmpty(other._deviceSubtype) || _deviceSubtype == other._deviceSubtype);
        }

        // the type's attributes on a device element of a request
        internal void AppendTo(XmlNode xmlDevice)
        {
            // Filter name and type are written only together, so a type missing either one adds
            // neither attribute.
            if (_filterName != null && _deviceType != null)
            {
                XmlHelper.AppendAttribute(xmlDevice, XmlTags.FilterName, _filterName);
                XmlHelper.AppendAttribute(xmlDevice, XmlTags.TypeDevice, _deviceType);
            }
            // An empty or null subtype writes no attribute at all.
            if (!String.IsNullOrEmpty(_deviceSubtype))
                XmlHelper.AppendAttribute(xmlDevice, XmlTags.SubtypeDevice, _deviceSubtype);
        }

        public override string ToString()
        {
            return _displayName;
        }
    }
}
