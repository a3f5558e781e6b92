/*
 * Builds file-dialog filter lists ("description|pattern" entries) from the formats reported by the
 * movie library, and converts durations between seconds, frame counts, TimeSpan and DateTime.
 * GetMediaFilters asks SLTMMovieCreator for the video or image filter strings, splits them into
 * pairs and gathers every parenthesised extension group into an "all supported" entry placed
 * first. GetAllMediaFilters runs it twice and merges the image header into the video list. The
 * duration helpers are independent and drop any whole-day part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MovieListLibraryLib;
using EvveVex;
using System.Windows.Threading;
#pragma warning disable 1591, 618, 67

namespace MivaRia
{
    public class CommonMethods : Window
    {
        private static TransString ts_Allfiles = "#All files (*.*) |*.*";
        private static TransString ts_Allsupportedimages = "#All supported images |";
        private static TransString ts_Allsupportedvideoformats = "#All supported video formats |";
        private static TransString ts_Allsupportedtypes = "#All supported types";

        /// <summary>
        /// Once both lists load, the layout is [all types, all video, all images, all files, video
        /// pairs...]. Image pairs themselves are not added. If the video list fails, null is
        /// returned even when images loaded.
        /// </summary>
        public static List<string> GetAllMediaFilters()
        {
            var Result = GetMediaFilters();
            var ImageResult = GetMediaFilters(true);
            if (ImageResult != null && ImageResult.Count > 1 && Result != null)
            {
                var Images = ImageResult[0];
                // Result.Count > 1 means the video list loaded; Result is known to be non-null
                // here, so only the video branch is guarded by the count.
                if (Result.Count > 1)
                {
                    Result.Insert(1, Images);
                    // Joins the video extensions with the image extensions, which are taken from
                    // the image header after its first '|'.
                    var All = Result[0] + ";" + Images.Remove(0, Images.IndexOf("|") + 1);
                    // Swaps the label part (everything before the first '|') for the "all
                    // supported types" label.
                    All = ts_Allsupportedtypes + All.Remove(0, All.IndexOf("|"));
                    Result.Insert(0, All);
                }
                else
                    Result.Add(Images);
            }
            return Result;
        }

        public static List<string> GetMediaFilters(bool Images = false)
        {
            var res = true;
            SLTMMovieCreator m_MovieCreator = new SLTMMovieCreatorClass();
            var Filter = (ISLTMMovieFilter)m_MovieCreator;
            var Result = new List<string> { ts_Allfiles };
            string[] a = null;
            string filt = "";
            try
            {
                // The image query returns one string and the movie query returns an array, so both
                // are handled as an array. A thrown exception or a null result makes the method
                // return null.
                if (Images) 
                {
                    filt = Filter.GetFilters(SLTMMovieType.Image) as string;
                    a = new string[] { filt };
                }
                else
                    a = Filter.GetFilters(SLTMMovieType.Movie) as string[];
            }
            catch
            {
                res = false;
            }
            if (a == null)
                res = false;
            if (res)
            {
                string extlist = "";
                foreach (string str in a)
                {
                    var s = str;
                    var ExtList = str.Split(new char[] { '|' });
                    var n = ExtList.Count();
                    // Consecutive fields form pairs, and an odd trailing field is dropped. "AVI
                    // (*.avi)|*.avi|MP4 (*.mp4)|*.mp4" gives two entries.
                    for (var i = 0; i < n - 1; i += 2)
                        Result.Add(ExtList[i] + "|" + ExtList[i + 1]);
                    // Collects the text of each "(...)" group joined by ';'. For the example
                    // above, extlist becomes "*.avi;*.mp4".
                    while (true)
                    {
                        var index1 = s.IndexOf("(");
                        if (index1 == -1)
                            break;
                        var index2 = s.IndexOf(")");
                        if (extlist != "" && extlist[extlist.Length - 1] != ';')
                            extlist += ';';
                        extlist += s.Substring(index1 + 1, index2 - index1 - 1);
                        s = s.Substring(index2 + 1);
                    }
                }
                string Header = Images ? ts_Allsupportedimages : ts_Allsupportedvideoformats;
                // The final order is [header+extensions, all files, pairs...].
                Result.Insert(0, Header + extlist);

            }
            else
                return null;
            return Result;
        }

        /// <summary>
        /// Shows the sub-second part as a frame number, and a FrameRate of 0 falls back to 25. For
        /// 3725.48 s at 25 fps: 1 h 2 m 5 s 480 ms, and 480 / 40 = 12, giving "1:02:05.12". Days
        /// are dropped because only ts.Hours is used.
        /// </summary>
        public static string DurationToString(double Duration, double FrameRate)
        {
            if (FrameRate == 0)
                FrameRate = 25;
            var ts = TimeSpan.FromSeconds(Duration);
            return string.Format("{0}:{1, 2:d2}:{2, 2:d2}.{3, 2:d2}", ts.Hours, ts.Minutes, ts.Seconds, (int)(ts.Milliseconds / (1000 / FrameRate)));
        }

        public static string DurationShotsToString(int DurationShots, double FrameRate)
        {
            if (FrameRate == 0)
                FrameRate = 25;
            // Converts frames to seconds first, so 100 frames at 25 fps become 4 s.
            return DurationToString(DurationShots / FrameRate, FrameRate);
        }

        public static DateTime DurationToDateTime(double Duration)
        {
            var ts = TimeSpan.FromSeconds(Duration);
            // Places the time of day on date 0001-01-01, and any whole days of the duration are
            // lost.
            return new DateTime(1, 1, 1, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }

        public static double DateTimeToDuration(DateTime dt)
        {
            // Reads only the time of day and ignores the date, so 1:02:05.480 gives 3725.48.
            return dt.Hour * 3600 + dt.Minute * 60 + dt.Second * 1 + (double)dt.Millisecond / 1000;
        }

        public static double TimeSpanToDuration(TimeSpan ts)
        {
            // TimeSpan.Days is ignored, so the result stays below 86400.
            return ts.Hours * 3600 + ts.Minutes * 60 + ts.Seconds * 1 + (double)ts.Milliseconds / 1000;
        }
    }
}
