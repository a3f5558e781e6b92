/*
 * Starts playback and preview for buttons and collection rows, tracking what is playing and what
 * is previewed in w_Main.CurPlayingObject and CurPreviewObject. GetBP turns a clicked object into
 * a clButtonProperty: custom buttons come from ButtonsCollection, and grid rows become a File
 * source with a name and marks. Play first sends the previously playing object to preview, then
 * builds a clPlayingObj with start and error callbacks and hands it to ShowFileOnDevice or
 * ShowLiveVideo. Preview loads a file preview or prepares and previews a live line. Both report
 * failures by showing a message and disabling the button.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using MivaRia;
using EvveVex;

namespace FDMixer {
    partial class MainWindow {
        class clPlayingObj {
            public clButtonProperty bp;
            public object Obj;
            public int AttemptsCount;
            public Action<clPlayingObj> PlayngStarted;
            public Action<clPlayingObj> PreviewStarted;
            public Action<clPlayingObj, String> ErrorOccured;
        }
        class clPlay {
            static TransString ts_Cannotplayfile = (TransString)"#Cannot play file (possibly unknown format)";
            /// <summary>
            /// Rows tagged with clRowOfCollection give the full path and marks. Other rows use
            /// their tooltip as the file name, which is null when the tooltip is not a string.
            /// Objects that are neither buttons nor rows give null.
            /// </summary>
            public clButtonProperty GetBP(Object Obj) {
                if (Obj is ucCustomButton.clCustomButton) {
                    return w_Main.ButtonsCollection.GetButtonProperty(Obj as ucCustomButton.clCustomButton);
                }
                clButtonProperty bp = new clButtonProperty();
                if (Obj is CustomGrid.stRow) {
                    CustomGrid.stRow r = Obj as CustomGrid.stRow;
                    clRowOfCollection r1 = r.Tag as clRowOfCollection;
                    if (r1 != null) {
                        bp.FileName = r1.sFullName;
                        bp.Marks = r1.Marks;
                    } else
                        bp.FileName = r.ToolTip as String;
                    bp.Source = SourceType.File;
                    return bp;
                }
                return null;
            }
            public void Play(Object Obj) {
                clButtonProperty bp;
                object LastPlayingObject = w_Main.CurPlayingObject;
                // On a new selection, the object that was playing (or the clicked one when nothing
                // was playing) goes to preview. CurPreviewObject is cleared first so that
                // Preview's "already previewed" early return does not skip it.
                if (LastPlayingObject != Obj) {
                    if (LastPlayingObject == null) LastPlayingObject = Obj;
                    MivaRia.MyApp.RunInSameThread(() => {
                        w_Main.CurPreviewObject = null;
                        Preview(LastPlayingObject);
                    });
                }
                bp = GetBP(Obj);
                clPlayingObj pi = new clPlayingObj() { Obj = Obj, bp = bp };
                // Once playback starts, whatever was playing moves to the preview slot and the new
                // object becomes the playing one.
                pi.PlayngStarted += new Action<clPlayingObj>((po1) => {
                    if (w_Main.CurPlayingObject != null) w_Main.CurPreviewObject = w_Main.CurPlayingObject;
                    w_Main.CurPlayingObject = po1.Obj;
                });
                pi.ErrorOccured += new Action<clPlayingObj, string>((po1, ErrMsg) => {
                    po1.bp.ButtonEnabled = false;
                    w_Main.CurPreviewObject = null;
                    // The message names the file for file sources, or the video line name for live
                    // ones.
                    string sSrc = po1.bp.Source == SourceType.File ? po1.bp.FileName : po1.bp.VideoLine.VLineName;
                    w_Main.ShowMessageViaInoke((TransString)ErrMsg, sSrc, waTransNeed: true);
                });
                if (bp.Source == SourceType.File) {
                    w_Main.ShowFileOnDevice(pi);
                }
                if (bp.Source == SourceType.VideoIn) {
                    if (!w_Main.Playback.PrepareTargetLayer(bp.VideoLine)) {
                        // This specific marker is not reported as an error. It only starts the
                        // short fail-switch timer.
                        if (w_Main.Playback.sLastException == "SAME_INPUT") {
                            SameInputExceptionThrown();
                            return;
                        }
                        // The message text is the region and line joined with a dot, e.g. "R1.L1
                        // (reason)". An empty line name gives just "R1 (reason)".
                        if (pi.ErrorOccured != null)
                        pi.ErrorOccured(pi,
                            (string)ts_Error_LineInit
                            + bp.VideoLine.RegName + (bp.VideoLine.VLineName != "" ? "." + bp.VideoLine.VLineName : "") +
                            " (" + w_Main.Playback.sLastException + ")");
                        return;
                    }
                    w_Main.ShowLiveVideo(pi);
                }
            }
            public void Preview(Object Obj) {
                // Previewing the object that is already previewed does nothing.
                if (w_Main.CurPreviewObject == Obj) return;
                // The preview slot is cleared unless it mirrors the playing object, and it is set
                // to Obj only when Obj is not playing. For example, with A playing and B
                // previewed, Preview(A) leaves the slot null, while Preview(C) sets it to C.
                if (w_Main.CurPlayingObject != w_Main.CurPreviewObject)
                    w_Main.CurPreviewObject = null;
                if (w_Main.CurPlayingObject != Obj)
                    w_Main.CurPreviewObject = Obj;
                clButtonProperty bp = GetBP(Obj);
                clPlayingObj pi = new clPlayingObj() { Obj = Obj, bp = bp };
                if (bp.Source == SourceType.File) {
                    // On success this returns at once. On failure the preview is cleared, the
                    // movie's last exception text is shown, and the button is disabled.
                    if (w_Main.ShowFilePreview(bp.FileName, bp.Marks)) return;
                    w_Main.CurPreviewObject = null;
                    w_Main.ShowMessageViaInoke(ts_Cannotplayfile, bp.FileName, waTransNeed: true, sAddInfo: w_Main.Movie.sLastExeption);
                    bp.ButtonEnabled = false;
                }
                if (bp.Source == SourceType.VideoIn) {
                    if (!w_Main.Playback.PrepareTargetLayer(bp.VideoLine)) {
                        if (w_Main.Playback.sLastException == "SAME_INPUT") {
                            SameInputExceptionThrown();
                            return;
                        }
                        w_Main.ShowMessageViaInoke((TransString)(
                            (string)ts_Error_LineInit
                            + bp.VideoLine.RegName + (bp.VideoLine.VLineName != "" ? "." + bp.VideoLine.VLineName : "") +
                            " (" + w_Main.Playback.sLastException + ")"
                            ));
                        bp.ButtonEnabled = false;
                        return;
                    }
                    w_Main.Playback.PreviewLayer(null);
                }
            }

            private static void SameInputExceptionThrown() {
                // Each call attaches one more Tick handler that stops the timer, and handlers from
                // earlier calls stay attached. The timer is then restarted with a 50 ms interval.
                w_Main.dt_FailInputSwitch.Tick += new EventHandler((o, ea) => {
                    w_Main.dt_FailInputSwitch.Stop();
                });
                w_Main.dt_FailInputSwitch.Interval = TimeSpan.FromMilliseconds(50);
                w_Main.dt_FailInputSwitch.Start();
            }
        }
    }
}
