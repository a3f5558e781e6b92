/*
 * Declares flag, panel, playing-kind and panel-area enums plus a drive label pair for the main
 * window, and a class that copies a board object description out of CFDObjectInfo. The copying
 * constructor turns each ushort-array name field into a string through
 * clPlaybackLib.UShortArr2String and copies the numeric fields one to one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using Trinet.Networking;
using MivaRia;
using FDExtSrvdLib;

namespace FDMixer {
    partial class MainWindow {
        /// <summary>
        /// Each named category is a single bit, so categories combine with |. Any sets every bit
        /// below the sign bit, so it also covers Func (0x400), even though Func is listed after it.
        /// </summary>
        [Flags]
        public enum DbgT {
            None = 0x00000000,
            Invoke = 0x00000001,
            Timer = 0x00000002,
            PlayFile = 0x00000004,
            PlayRegion = 0x00000008,
            Event = 0x00000010,
            Exception = 0x00000020,
            FileOperation = 0x00000040,
            AppOperation = 0x00000080,
            InnerDebug = 0x00000100,
            MovieList = 0x00000200,
            Any = 0x7FFFFFFF,
            Func = 0x00000400
        }
        public enum PanelType {
            Collection,
            Directory,
        }
        /// <summary>
        /// NotDefined is -1, outside the 0, 1, 2 run of the real kinds, so it can be told apart
        /// from any of them.
        /// </summary>
        public enum PlayingTypes { Movie, Picture, Line, NotDefined = -1 }
        enum awPanels {
            awButtonPanel,
            awDirectory,
            awCollection,
            awPreviewOut,
            awPreviewIn,
        }
        public struct stDrive {
            public string Label;
            public DriveInfo Info;
        }
    }
    public class stCFDObjectInfo {
        public int BoardIndex;
        public CFDObjType FDObjType;
        public int IndexInBoard;
        public int ObjTypeChannel;
        public int SoundChannels;
        public int Valid;
        public string sBoardName;
        public string sBoardType;
        public string sFDObjFriendlyName;
        public string sFDObjName;
        public string sFDObjRegName;
        public CBoardSoundParams SoundParams;
        public CBoardVideoParams VideoParams;
        public IFDCaptureVideoEx ICaptureVideo;

        /// <summary>
        /// Only the name strings and the numeric fields are filled here. SoundParams, VideoParams
        /// and ICaptureVideo stay null until a caller assigns them.
        /// </summary>
        public stCFDObjectInfo(CFDObjectInfo Source) {
            sBoardName = clPlaybackLib.UShortArr2String(Source.m_BoardName);
            sBoardType = clPlaybackLib.UShortArr2String(Source.m_BoardType);
            sFDObjFriendlyName = clPlaybackLib.UShortArr2String(Source.m_FDObjFriendlyName);
            sFDObjName = clPlaybackLib.UShortArr2String(Source.m_FDObjName);
            sFDObjRegName = clPlaybackLib.UShortArr2String(Source.m_FDObjRegName);
            BoardIndex = Source.m_BoardIndex;
            FDObjType = Source.m_FDObjType;
            IndexInBoard = Source.m_IndexInBoard;
            ObjTypeChannel = Source.m_ObjTypeChannel;
            SoundChannels = Source.m_SoundChannels;
            Valid = Source.m_Valid;

        }
    }
}
