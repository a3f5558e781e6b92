/*
 * Wraps an object cast to IFDCaptureVideoEx and forwards FIFO statistics, timing, parameter
 * queries and raw sound, field and frame reads to it through Do. Each out or ref parameter passes
 * through a local, because a lambda cannot capture ref or out parameters. Outputs are copied back
 * after Do, so a call that does not run yields the locals' zero or default values. Buffers arrive
 * as raw pointers with a size cb, so the caller supplies that memory and must keep it valid while
 * the call runs.
 */
#region Using directives

using System;
using EvveVex;
using FDExtSrvdLib;

#endregion


namespace SLCommonWork.ComWrappers {
    public class Com_IFDCaptureVideoEx : ErrInfo {
        /// <summary>
        /// Set by the cast in the constructor; every method calls through it.
        /// </summary>
        IFDCaptureVideoEx  Com;

        public Com_IFDCaptureVideoEx( object obj )  : base( "IFDCaptureVideoEx") {
            ECast(obj, () => Com = (IFDCaptureVideoEx)obj);
        }

        public override object ComObject { get { return Com; } }


        /// <summary>
        /// All four outputs are 0 when the call does not run.
        /// </summary>
        public unsafe void FDGetFifoStats( out uint pMaxFifoSizeInFrames, out uint pFifoSizeInFrames, out ulong pNewestFrameNumber, out ulong pFrameTime ) {
            uint maxsize = 0;
            uint size = 0;
            ulong newest = 0;
            ulong time = 0;
            Do(() => Com.FDGetFifoStats(out maxsize, out size, out newest, out time), "FDGetFifoStats", null);
            pMaxFifoSizeInFrames = maxsize;
            pFifoSizeInFrames = size;
            pNewestFrameNumber = newest;
            pFrameTime = time;
        }
        public void FDGetSoundParams( out CBoardSoundParams pSoundParams ) {
            // The struct goes to the COM call by ref, starting from a new default instance, and
            // the caller receives whatever the call leaves in it.
            CBoardSoundParams ret = new CBoardSoundParams();
            Do(() => Com.FDGetSoundParams(ref ret), "FDGetSoundParams", null);
            pSoundParams = ret;
        }
        public void FDGetVideoParams( out CBoardVideoParams pVideoParams ) {
            CBoardVideoParams ret = new CBoardVideoParams();
            Do(() => Com.FDGetVideoParams(ref ret), "FDGetVideoParams", null);
            pVideoParams = ret;
        }
        public void FDGetVideoTime( out ulong pFrameNumber, out ulong pFrameTime ) {
            ulong num = 0;
            ulong time = 0;
            Do(() => Com.FDGetVideoTime(out num, out time), "FDGetVideoTime", null);
            pFrameNumber = num;
            pFrameTime = time;
        }
        public unsafe void FDReadSoundData( byte* Buffer, uint cb, ref ulong pFrameNumber, out uint prtSize, CFDCaptureSoundFormat DataFormat, uint ChannelMask ) {
            // The caller's frame number is copied in, but the COM call takes the local as out and
            // so overwrites it. The incoming value survives only if the call does not run, and
            // prtSize is then 0.
            ulong num = pFrameNumber;
            uint size = 0;
            Do(() => Com.FDReadSoundData(Buffer, cb, out num, out size, DataFormat, ChannelMask), "FDReadSoundData", null);
            pFrameNumber = num;
            prtSize = size;
        }
        public unsafe void FDReadVideoFieldData(byte* Buffer,  uint cb,  int stride,  ref ulong pFrameNumber, out ulong pWSSFlags,  CFDCaptureVideoFormat DataFormat,  sbyte UpperField)
        {
            // As in FDReadSoundData, the frame number comes back as an out value of the COM call,
            // and pWSSFlags is 0 if the call does not run.
            ulong num = pFrameNumber;
            ulong wss = 0;
            Do(() => Com.FDReadVideoFieldData(Buffer, cb, stride, out num, out wss, DataFormat, UpperField), "FDReadVideoFieldData", null);
            pFrameNumber = num;
            pWSSFlags = wss;
        }

        public unsafe void FDReadVideoFieldDataEx(byte* Buffer,  uint cb,  int stride,  int x,  int y,  int dx,  int dy,  ref ulong pFrameNumber, out ulong pWSSFlags,  CFDCaptureVideoFormat DataFormat,   sbyte UpperField) {
            // Same flow as FDReadVideoFieldData, with x, y, dx and dy forwarded unchanged.
            ulong num = pFrameNumber;
            ulong wss = 0;
            Do(() => Com.FDReadVideoFieldDataEx(Buffer, cb, stride, x, y, dx, dy, out num, out wss, DataFormat, UpperField), "FDReadVideoFieldDataEx", null);
            pFrameNumber = num;
            pWSSFlags = wss;
        }
        public unsafe void FDReadVideoFrameData(byte* Buffer,  uint cb,  int stride,  ref ulong pFrameNumber, out ulong pWSSFlags,    CFDCaptureVideoFormat DataFormat) {
            // Same flow as the field reads, but with no UpperField argument.
            ulong num = pFrameNumber;
            ulong wss = 0;
            Do(() => Com.FDReadVideoFrameData(Buffer, cb, stride, out num, out wss, DataFormat), "FDReadVideoFrameData", null);
            pFrameNumber = num;
            pWSSFlags = wss;
        }

        public unsafe void FDReadVideoFrameDataEx( byte* Buffer, uint cb, int stride, int x, int y, int dx, int dy, ref ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat ) {
            ulong num = pFrameNumber;
            ulong wss = 0;
            Do(() => Com.FDReadVideoFrameDataEx(Buffer, cb, stride, x, y, dx, dy, out num, out wss, DataFormat), "FDReadVideoFrameDataEx", null);
            pFrameNumber = num;
            pWSSFlags = wss;
        }
        public void FDReadWSSData( out ulong pWSSFlags ) {
            ulong wss = 0;
            Do(() => Com.FDReadWSSData(out wss), "FDReadWSSData", null);
            pWSSFlags = wss;
        }



        public unsafe void GetSoundLevels( double* pLevels, uint LevelsNumber, out ulong pFrameNumber, uint ChannelMask ) {
            // pLevels and LevelsNumber are forwarded unchanged. Only the frame number comes back
            // through a local, and it is 0 when the call does not run.
            ulong num = 0;
            Do(() => Com.GetSoundLevels(pLevels, LevelsNumber, out num, ChannelMask), "GetSoundLevels", null);
            pFrameNumber = num;
        }

    }

}
