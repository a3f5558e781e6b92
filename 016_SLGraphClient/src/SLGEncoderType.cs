/*
 * Describes the encoders a server offers and their presets, read from the server's encoder list
 * elements. SLGEncoder resolves its type and preset ids through these objects, and
 * SLGEncoderPreset holds one preset's id and name. Default settings are fetched lazily from the
 * server on first access.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// An encoder a server offers (e.g. "MPEG2", "AVC", "AAC") with its presets and default
    /// settings.
    /// </summary>
    [System.Runtime.InteropServices.Guid("FC76965F-3170-4DF5-9D12-E7A5C53F896C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGEncoderType")]
    public class SLGEncoderType
    {
        SLGServer _server;
        string _id;
        string _displayName;
        string _configuration;
        List<SLGEncoderPreset> _presets = new List<SLGEncoderPreset>();

        internal SLGEncoderType(SLGServer server, XmlNode xmlEncoder)
        {
            _server = server;
            _id = XmlRequest.GetString(xmlEncoder, XmlTags.Id);
            // A missing DisplayName falls back to the Id, so ToString always has a text whenever
            // the Id exists.
            _displayName = XmlRequest.GetString(xmlEncoder, XmlTags.DisplayName) ?? _id;
            // Only direct Preset children become presets, in document order.
            foreach (XmlNode xmlPreset in xmlEncoder.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlPreset, XmlTags.Preset))
                    _presets.Add(new SLGEncoderPreset(xmlPreset));
            }
        }

        public string Id
        {
            get { return _id; }
        }

        // the default settings, a Settings element; read from the server once
        public string Configuration
        {
            get
            {
                // A null reply from the server is not cached, so the next access asks again.
                if (_configuration == null)
                    _configuration = _server.GetEncoderConfiguration(_id);
                return _configuration;
            }
        }

        internal SLGEncoderPreset GetPresetById(string id)
        {
            // Returns the first preset whose Id equals id exactly, or null when none matches.
            return _presets.Find(delegate(SLGEncoderPreset preset) { return preset.Id == id; });
        }

        public override string ToString()
        {
            return _displayName;
        }
    }

    [System.Runtime.InteropServices.Guid("2B41E85D-B0A2-41D4-B08F-D3AFD0FB8C1C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGEncoderPreset")]
    public class SLGEncoderPreset
    {
        string _id;
        string _name;

        internal SLGEncoderPreset(XmlNode xmlPreset)
        {
            _id = XmlRequest.GetString(xmlPreset, XmlTags.Id);
            // As with encoder types, a preset without a Name shows its Id.
            _name = XmlRequest.GetString(xmlPreset, XmlTags.Name) ?? _id;
        }

        public string Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
