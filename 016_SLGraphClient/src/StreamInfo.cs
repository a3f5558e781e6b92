using System;

namespace SLGraphClient
{
    /// <summary>
    /// Kinds of substreams (SLGSubstream.StreamInfo): the kind is the high byte, compared as
    /// StreamInfo &amp; 0xFF00. The values are the stream-info codes of the graph engine.
    /// </summary>
    public enum StreamInfo
    {
        StreamType_Video1 = 0x0100,
        StreamType_Video2 = 0x0200,
        StreamType_Audio1 = 0x0300,
        StreamType_Audio2 = 0x0400,
        StreamType_EAC3 = 0x0500,
        StreamType_Subtitle1 = 0x0600,
        StreamType_Subtitle2 = 0x0700,
        StreamType_Scte35 = 0x0800
    }
}
