using System;
using System.Xml;

namespace SLGraphClient
{
    /// <summary>
    /// A graph configuration kept in a file, to be edited and loaded as a new graph.
    /// </summary>
    [System.Runtime.InteropServices.Guid("32079513-5FE0-44A6-AD97-68003F9776C1")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGGraphTemplate")]
    public class SLGGraphTemplate
    {
        string _configuration;

        // the template's graph XML
        public string Configuration
        {
            get { return _configuration; }
        }

        public int Load(string path)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                _configuration = xmlDoc.OuterXml;
                return SLGErrorCodes.S_OK;
            }
            catch
            {
            }
            return SLGErrorCodes.E_FAIL;
        }
    }
}
