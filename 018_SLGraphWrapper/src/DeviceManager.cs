/*
 * Lists the input or output devices that the engine's COM device manager reports, one XML element
 * per device. A new SLDeviceMgrClass is created for each request. Every device object, and then
 * the manager, is released in finally blocks, so COM references are freed even when building the
 * XML throws. Any Request value other than the two listing requests returns false with nothing
 * written.
 */
using System.Xml;
using SLGraphServiceLib;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// Answers the &lt;DeviceManager/&gt; requests ListInputDevices and ListOutputDevices from the
    /// engine's device manager: one element per device kind,
    /// &lt;InputDevice FilterName TypeDevice SubtypeDevice DisplayName&gt;&lt;Settings/&gt;...&lt;/InputDevice&gt;
    /// (OutputDevice alike), the Settings being the kind's defaults. These are the attributes that
    /// AddInputDevice and AddOutputDevice take back.
    /// </summary>
    internal static class DeviceManager
    {
        public static bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attRequest = XmlHelper.GetAttributeByName(XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes), "Request");
            if (attRequest == null)
                return false;
            bool input = attRequest.Value == "ListInputDevices";
            if (!input && attRequest.Value != "ListOutputDevices")
                return false;

            ISLDeviceMgr slDevMgr = new SLDeviceMgrClass();
            try
            {
                // The count is read once, and devices are then fetched by index from 0 to count -
                // 1.
                int count = input ? slDevMgr.GetCountInputDevice() : slDevMgr.GetCountOutputDevice();
                for (int i = 0; i < count; i++)
                {
                    string internalName = null, physicalName = null;
                    // Both start at 0, so an input device without ISLInputDeviceEx reports
                    // SubtypeDevice="0".
                    SLTypeDevice type = 0;
                    SLSubtypeDevice subtype = 0;
                    object device;
                    if (input)
                    {
                        SLInputDevice slInputDevice = slDevMgr.GetInputDeviceByIndex(i);
                        slInputDevice.GetDeviceInfo(ref internalName, ref physicalName, ref type);
                        ISLInputDeviceEx slDevEx = slInputDevice as ISLInputDeviceEx;
                        if (slDevEx != null)
                            slDevEx.GetSubtypeDevice(ref subtype);
                        device = slInputDevice;
                    }
                    else
                    {
                        SLOutputDevice slOutputDevice = slDevMgr.GetOutputDeviceByIndex(i);
                        slOutputDevice.GetDeviceInfo(ref internalName, ref physicalName, ref type);
                        slOutputDevice.GetSubtypeDevice(ref subtype);
                        device = slOutputDevice;
                    }
                    try
                    {
                        XmlNode xmlDevice = xmlResult.AppendChild(xmlDocRes.CreateElement(input ? "InputDevice" : "OutputDevice"));
                        XmlHelper.AppendAttribute(xmlDevice, "FilterName", internalName);
                        // Enum values are written as their integer values, not their names.
                        XmlHelper.AppendAttribute(xmlDevice, "TypeDevice", ((int)type).ToString());
                        XmlHelper.AppendAttribute(xmlDevice, "SubtypeDevice", ((int)subtype).ToString());
                        XmlHelper.AppendAttribute(xmlDevice, "DisplayName", physicalName);
                        ISLConfig slConfig = device as ISLConfig;
                        if (slConfig != null)
                        {
                            XmlDocument xmlSettings = new XmlDocument();
                            // Get returns a run of sibling elements, so it is wrapped in a Root
                            // element to parse, and Root's content is then copied under the device
                            // element.
                            xmlSettings.LoadXml("<Root>" + slConfig.Get() + "</Root>");
                            XmlHelper.CopyNode(xmlDevice, xmlSettings.DocumentElement);
                        }
                    }
                    finally
                    {
                        // Released even when appending or parsing throws, before the next index is
                        // fetched.
                        Marshal.ReleaseComObject(device);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slDevMgr);
            }
            return true;
        }
    }
}
