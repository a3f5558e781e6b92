/*
 * Describes a switch between two video lines: the source and target lines, their Z orders, and the
 * shot and time when preparation finished. The Z getters ask the shared clPlaybackLib which kind
 * of video was last shown or prepared. When it was a file, they return -32767 instead of the
 * stored value, so the constructor's Playback must not be null before either Z is read.
 */
using System;

namespace FDMixer {
    public class stSwitchLines {
        public stVideoLineInfo from_vli, to_vli;
        /// <summary>
        /// Both Z values default to Int32.MaxValue until they are set.
        /// </summary>
        private int _from_Z = Int32.MaxValue;
        private int _to_Z = Int32.MaxValue;
        private clPlaybackLib Playback;
        public ulong PrepareFinish_Shot;
        public int from_Z {
            get {
                // The stored Z is returned only while the last shown video is not a file;
                // otherwise the getter returns -Int16.MaxValue, which is -32767.
                if (Playback.LastShownVideo != VideoTypes.lv_File)
                    return _from_Z;
                return -Int16.MaxValue;
            }
            set {
                _from_Z = value;
            }
        }
        public int to_Z {
            get {
                // Same rule as from_Z, but checked against the prepared video rather than the last
                // shown one.
                if (Playback.PreparedVideo != VideoTypes.lv_File)
                    return _to_Z;
                return -Int16.MaxValue;
            }
            set {
                _to_Z = value;
            }
        }

        public DateTime PrepareFinish_Time = new DateTime();
        public stSwitchLines(clPlaybackLib _Playback) {
            Playback = _Playback;
        }
    }
}
