/*
 * Represents one encoder of an input program, with its video and audio halves and the output
 * programs it feeds. The constructor reads the encoder element: its Id gives the object string
 * that every Send uses, its Video and Audio children are resolved against the server's encoder
 * types and presets, and each OutputDevice child becomes an SLGOutputProgram. Requests go through
 * XmlRequest.Send with this encoder's own ErrorInfo; a null reply is a failure. SetConfiguration
 * and UpdateConfiguration change the cached video and audio fields only after a successful reply.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// An encoder of an input program: its video and audio encoder types, presets and settings,
    /// and the output programs it feeds.
    /// </summary>
    [System.Runtime.InteropServices.Guid("78335596-6DD8-4AFE-9BF7-527D598BFFB3")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGEncoder")]
    public class SLGEncoder : ISLGSupportErrorInfo, ISLGComponent
    {
        SLGInputProgram _program;
        string _id;
        string _xmlObjString;
        SLGEncoderType _videoType;
        SLGEncoderPreset _videoPreset;
        string _videoConfiguration;
        SLGEncoderType _audioType;
        SLGEncoderPreset _audioPreset;
        string _audioConfiguration;
        /// <summary>
        /// Built only by the constructor; OutputPrograms and the enumerator hand out this same
        /// list.
        /// </summary>
        List<SLGOutputProgram> _outputPrograms = new List<SLGOutputProgram>();
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGEncoder(SLGInputProgram program, XmlNode xmlEncoder)
        {
            _program = program;
            _id = XmlRequest.GetString(xmlEncoder, XmlTags.Id);
            // The graph is reached through the program's input device and shared by the object
            // string and the output programs.
            SLGGraph graph = program.InputDevice.Graph;
            _xmlObjString = graph.BuildObject(XmlTags.Encoder, XmlTags.Id, _id);
            ReadConfiguration(xmlEncoder);
            // Only direct OutputDevice children become output programs; any other child element,
            // such as Video or Audio, is skipped.
            foreach (XmlNode xmlOutput in xmlEncoder.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlOutput, XmlTags.OutputDevice))
                    _outputPrograms.Add(new SLGOutputProgram(graph, xmlOutput, program));
            }
        }

        // reads <Video Type Preset><Settings/></Video><Audio ...> children
        private void ReadConfiguration(XmlNode xmlEncoder)
        {
            SLGServer server = _program.InputDevice.Graph.Server;
            // A missing Video or Audio element leaves that half's fields as they were, so a reply
            // without them keeps the earlier values.
            XmlNode xmlVideo = XmlHelper.GetFirtsElementByName(xmlEncoder.ChildNodes, XmlTags.Video);
            if (xmlVideo != null)
            {
                _videoType = server.GetEncoderTypeById(XmlRequest.GetString(xmlVideo, XmlTags.Type));
                // The preset is null when the type id is unknown to the server's list or the type
                // has no preset with that id.
                _videoPreset = _videoType == null ? null : _videoType.GetPresetById(XmlRequest.GetString(xmlVideo, XmlTags.Preset));
                // The settings are the XML that XmlHelper.GetChildsXml takes from the Settings
                // child of Video or Audio.
                _videoConfiguration = XmlHelper.GetChildsXml(xmlVideo, XmlTags.Settings);
            }
            XmlNode xmlAudio = XmlHelper.GetFirtsElementByName(xmlEncoder.ChildNodes, XmlTags.Audio);
            if (xmlAudio != null)
            {
                _audioType = server.GetEncoderTypeById(XmlRequest.GetString(xmlAudio, XmlTags.Type));
                _audioPreset = _audioType == null ? null : _audioType.GetPresetById(XmlRequest.GetString(xmlAudio, XmlTags.Preset));
                _audioConfiguration = XmlHelper.GetChildsXml(xmlAudio, XmlTags.Settings);
            }
        }

        public SLGEncoderType VideoType
        {
            get { return _videoType; }
        }

        public SLGEncoderPreset VideoPreset
        {
            get { return _videoPreset; }
        }

        public string VideoConfiguration
        {
            get { return _videoConfiguration; }
        }

        public SLGEncoderType AudioType
        {
            get { return _audioType; }
        }

        public SLGEncoderPreset AudioPreset
        {
            get { return _audioPreset; }
        }

        public string AudioConfiguration
        {
            get { return _audioConfiguration; }
        }

        internal List<SLGOutputProgram> OutputPrograms
        {
            get { return _outputPrograms; }
        }

        /// <summary>
        /// Enumerates the live list, so the enumerator is only valid while that list stays
        /// unchanged.
        /// </summary>
        public IEnumerator<SLGOutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        private XmlNode Send(XmlDocument request)
        {
            return XmlRequest.Send(_program.InputDevice.Graph.Scheduler, _xmlObjString, request, _errorInfo);
        }

        /// <summary>
        /// Sets both encoders: type, preset (may be null) and settings (a Settings element).
        /// </summary>
        public int SetConfiguration(SLGEncoderType videoType, SLGEncoderPreset videoPreset, string videoConfiguration,
            SLGEncoderType audioType, SLGEncoderPreset audioPreset, string audioConfiguration)
        {
            // Both types are required because AppendEncoder writes type.Id unconditionally;
            // presets and configurations may be null.
            if (videoType == null || audioType == null)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.SetConfiguration);
            try
            {
                // Video is appended before Audio; if either configuration is not well-formed XML,
                // nothing is sent and the cached fields stay unchanged.
                AppendEncoder(request, XmlTags.Video, videoType, videoPreset, videoConfiguration);
                AppendEncoder(request, XmlTags.Audio, audioType, audioPreset, audioConfiguration);
            }
            catch (XmlException ex)
            {
                // The parser's message is kept as details, so GetLastErrorInfo can report why the
                // argument was rejected.
                _errorInfo.code = SLGErrorCodes.E_INVALIDARG;
                _errorInfo.details = ex.Message;
                return SLGErrorCodes.E_INVALIDARG;
            }
            if (Send(request) == null)
                return SLGErrorCodes.E_FAIL;

            // All six fields are replaced together, and only after the server accepted; a null
            // preset or configuration is stored as null.
            _videoType = videoType;
            _videoPreset = videoPreset;
            _videoConfiguration = videoConfiguration;
            _audioType = audioType;
            _audioPreset = audioPreset;
            _audioConfiguration = audioConfiguration;
            return SLGErrorCodes.S_OK;
        }

        private static void AppendEncoder(XmlDocument request, string element, SLGEncoderType type,
            SLGEncoderPreset preset, string configuration)
        {
            // Each half becomes a child element of the request root carrying Type, an optional
            // Preset attribute and the configuration XML.
            XmlNode xmlEncoder = request.DocumentElement.AppendChild(request.CreateElement(element));
            XmlHelper.AppendAttribute(xmlEncoder, XmlTags.Type, type.Id);
            if (preset != null)
                XmlHelper.AppendAttribute(xmlEncoder, XmlTags.Preset, preset.Id);
            // XmlException from a malformed configuration propagates to SetConfiguration, which
            // turns it into E_INVALIDARG.
            XmlRequest.AppendXml(xmlEncoder, configuration);
        }

        public int UpdateConfiguration()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetConfiguration));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // The reply itself is passed as the encoder element, so Video and Audio are looked for
            // among its direct children.
            ReadConfiguration(xmlResult);
            return SLGErrorCodes.S_OK;
        }

        public int GetStatistics(out string statistics)
        {
            statistics = null;
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetStatistics));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            statistics = XmlRequest.GetString(xmlResult, XmlTags.Statistics);
            return SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            // Reports this encoder's ErrorInfo through SLGScheduler.GetLastErrorInfo using the
            // graph's scheduler.
            return SLGScheduler.GetLastErrorInfo(_program.InputDevice.Graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
