using System.Xml;

namespace SLGraphWrapper
{
    internal enum EncoderDataType
    {
        Video,
        Audio
    }

    /// <summary>
    /// A Configuration graph is edited by one session and dropped with it; a Running graph is
    /// loaded into the engine with its components and started.
    /// </summary>
    internal enum GraphCreationPurpose
    {
        Configuration,
        Running
    }

    internal delegate bool RequestProcessingDelegate(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult);
}
