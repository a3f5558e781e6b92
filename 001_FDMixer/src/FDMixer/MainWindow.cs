/*
 * Holds per-row data for the file collection grid (text metadata, a row number and in/out marks),
 * the marks type itself, and a grid paired with a starting row index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Trinet.Networking;
using MivaRia;
using SLTitleHelperLib;
using EvveVex;

namespace FDMixer {
    partial class MainWindow {
        public class clRowOfCollection {
            public string sFullName, sFileName, sFourCC, sFrameSize, sFrameRate, sDuration, sAspectRatio, sAudioChannels, sType;
            public bool IsGotInfo;
            public int RowNum;
            public clFileMarks Marks;
            /// <summary>
            /// Marks always exist on a row; both default to 0, which counts as "no marks".
            /// </summary>
            public clRowOfCollection(double MarkIn = 0, double MarkOut = 0) {
                Marks = new clFileMarks(MarkIn, MarkOut);
            }
        }
        public class clFileMarks {
            public double In, Out;
            public clFileMarks(double In = 0, double Out = 0) {
                this.In = In;
                this.Out = Out;
            }
            /// <summary>
            /// True only when both marks are 0. A row with In = 5 and Out = 0 is not empty, yet
            /// PrepareMovie still skips it, because it applies marks only when Out is nonzero.
            /// </summary>
            public bool IsEmpty {
                get {
                    return In == 0 && Out == 0;
                }
            }
        }
        class stObjToBackground {
            public CustomGrid CG;
            /// <summary>
            /// The -1 initial value is always overwritten by the constructor.
            /// </summary>
            public int StartRow = -1;
            public stObjToBackground(CustomGrid _CG, int _StartRow) {
                CG = _CG;
                StartRow = _StartRow;
            }
        }
    }
}
