/*
 * Names a stream by its major-type GUID and copies size fields from a media type's raw format
 * block into XML attributes. GetNameByGuid tests Video, Audio and Subtitle in turn and falls back
 * to "Data". Both StreamInfoHelper methods check the major type first, then read format memory
 * only when the block is large enough for the fields, so a matching type with a short or null
 * block still returns true but adds no attributes.
 */
using System;
using System.Globalization;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// Names a stream by its DirectShow major type.
    /// </summary>
    internal static class MediaType
    {
        internal static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        internal static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        internal static readonly Guid Subtitle = new Guid("E487EB08-6B26-4BE9-9DD3-993434D313FD");

        public static string GetNameByGuid(Guid majorType, Guid subType)
        {
            if (majorType == Video)
                return "Video";
            if (majorType == Audio)
                return "Audio";
            if (majorType == Subtitle)
                return "Subtitle";
            return "Data";
        }
    }

    /// <summary>
    /// Writes what a media type's format block tells: Width and Height from a VIDEOINFOHEADER,
    /// Channels and SamplesPerSec from a WAVEFORMATEX. Each returns false when the media type is
    /// not of its kind.
    /// </summary>
    internal static class StreamInfoHelper
    {
        /// <summary>
        /// 88 is the 48 bytes before the BITMAPINFOHEADER (two 16-byte RECTs, two 4-byte bitrates,
        /// an 8-byte frame time) plus that header's 40 bytes.
        /// </summary>
        private const int VideoInfoHeaderSize = 88;   // rcSource, rcTarget, bitrates, frame time, BITMAPINFOHEADER
        private const int BitmapInfoHeaderOffset = 48;
        private const int WaveFormatExSize = 18;

        public static bool GetVideoStreamInfo(XmlNode xmlStream, AMMediaType mediaType)
        {
            if (mediaType == null || mediaType.majorType != MediaType.Video)
                return false;
            if (mediaType.formatSize >= VideoInfoHeaderSize && mediaType.formatPtr != IntPtr.Zero)
            {
                // biWidth and biHeight sit 4 and 8 bytes into the BITMAPINFOHEADER, so at offsets
                // 52 and 56 of the format block.
                int width = System.Runtime.InteropServices.Marshal.ReadInt32(mediaType.formatPtr, BitmapInfoHeaderOffset + 4);
                int height = System.Runtime.InteropServices.Marshal.ReadInt32(mediaType.formatPtr, BitmapInfoHeaderOffset + 8);
                XmlHelper.AppendAttribute(xmlStream, "Width", width.ToString(CultureInfo.InvariantCulture));
                // A negative biHeight marks a top-down bitmap; Math.Abs writes the row count
                // either way, so -1080 becomes 1080.
                XmlHelper.AppendAttribute(xmlStream, "Height", Math.Abs(height).ToString(CultureInfo.InvariantCulture));
            }
            return true;
        }

        public static bool GetAudioStreamInfo(XmlNode xmlStream, AMMediaType mediaType)
        {
            if (mediaType == null || mediaType.majorType != MediaType.Audio)
                return false;
            if (mediaType.formatSize >= WaveFormatExSize && mediaType.formatPtr != IntPtr.Zero)
            {
                // In WAVEFORMATEX the 16-bit nChannels follows the 2-byte wFormatTag, and the
                // 32-bit nSamplesPerSec starts at offset 4.
                short channels = System.Runtime.InteropServices.Marshal.ReadInt16(mediaType.formatPtr, 2);
                int samplesPerSec = System.Runtime.InteropServices.Marshal.ReadInt32(mediaType.formatPtr, 4);
                XmlHelper.AppendAttribute(xmlStream, "Channels", channels.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlStream, "SamplesPerSec", samplesPerSec.ToString(CultureInfo.InvariantCulture));
            }
            return true;
        }
    }
}
