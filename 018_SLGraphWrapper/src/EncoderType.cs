using System.Collections.Generic;
using System.IO;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// One encoder type from Encoders\&lt;Id&gt;.xml beside the program:
    /// &lt;Encoder Id="MPEG2" DataType="Video"&gt;&lt;Settings .../&gt;&lt;/Encoder&gt;, the Settings
    /// being its default configuration. Its presets are the files in Encoders\&lt;Id&gt;\ (each a
    /// &lt;Preset Id&gt; root with a Transformation child; localized copies in a subfolder per language).
    /// </summary>
    internal class EncoderType
    {
        private readonly string _id;
        private readonly EncoderDataType _dataType;
        private readonly string _configuration;
        private readonly List<EncoderPreset> _presets = new List<EncoderPreset>();

        public EncoderType(string configFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            _id = XmlHelper.GetAttributeByName(doc.DocumentElement, "Id").Value;
            _dataType = XmlHelper.GetAttributeByName(doc.DocumentElement, "DataType").Value == "Audio" ? EncoderDataType.Audio : EncoderDataType.Video;
            _configuration = XmlHelper.GetChildsXml(doc.DocumentElement, "Settings");

            string presetFolder = Path.Combine(Path.GetDirectoryName(configFile), _id);
            if (Directory.Exists(presetFolder))
            {
                foreach (string presetFile in Directory.GetFiles(presetFolder, "*.xml"))
                    _presets.Add(new EncoderPreset(presetFile));
            }
        }

        public string Id
        {
            get { return _id; }
        }

        public EncoderDataType DataType
        {
            get { return _dataType; }
        }

        public string Configuration
        {
            get { return _configuration; }
        }

        public IEnumerable<EncoderPreset> Presets
        {
            get { return _presets; }
        }

        public EncoderPreset getPresetsById(string id)
        {
            foreach (EncoderPreset preset in _presets)
            {
                if (preset.Id == id)
                    return preset;
            }
            return null;
        }
    }
}
