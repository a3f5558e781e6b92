/*
 * Translates between a device date/time format made of percent tokens, such as "%Y_%m_%d_%H_%M",
 * and a .NET date mask plus four date/time flags. It also builds a display file name from the same
 * mask and flags. ParseDeviceDateTimeFormat and GenerateDeviceDateTimeFormat are inverses over the
 * five masks in DateFormats. Any other mask is dropped when generating and comes back empty when
 * parsing. All members are static, and the only state is the two public static fields.
 */
using System;
using System.Text;
namespace SLStreamCapture
{
    public class FileTemplateHelper
    {
        /// <summary>
        /// The five masks that both conversion methods recognize; a mask outside this list has no
        /// device form.
        /// </summary>
        public static string[] DateFormats = new string[] { "yyyy_MM_dd", "yy_MM_dd", "MM_dd", "yyyy", "yy" };
        public static string Extension = ".wmv";
        public static void ParseDeviceDateTimeFormat(string deviceFormat, out string dateMask, out bool bDate, out bool bHours, out bool bMinutes, out bool bSeconds)
        {
            // All outputs are reset first, so a null or empty format returns every flag false and
            // an empty mask.
            dateMask = "";
            bDate = false;
            bHours = false;
            bMinutes = false;
            bSeconds = false;
            if (!String.IsNullOrEmpty(deviceFormat))
            {
                // Contains is case-sensitive, so "%m" (month) sets bDate while "%M" (minutes) sets
                // bMinutes.
                if (deviceFormat.Contains("%Y") || deviceFormat.Contains("%y") || deviceFormat.Contains("%d") || deviceFormat.Contains("%m"))
                {
                    bDate = true;
                }
                if (deviceFormat.Contains("%H"))
                {
                    bHours = true;
                }
                if (deviceFormat.Contains("%M"))
                {
                    bMinutes = true;
                }
                if (deviceFormat.Contains("%S"))
                {
                    bSeconds = true;
                }
                if (bDate)
                {
                    char[] charSeparator = new char[] { 'H', 'M', 'S' };
                    // The first 'H', 'M' or 'S' marks the start of the time part. Cutting two
                    // characters before it drops that token's '%' and the '_' ahead of it.
                    // Example: "%Y_%m_%d_%H" has 'H' at index 10, leaving "%Y_%m_%d". The date
                    // tokens must therefore come first. A format that starts with a time token
                    // gives a negative length, and Substring throws ArgumentOutOfRangeException.
                    int nSeparatorPos = deviceFormat.IndexOfAny(charSeparator);
                    string getDevFormatFromString;
                    if (nSeparatorPos == -1)
                    {
                        getDevFormatFromString = deviceFormat;
                    }
                    else
                    {
                        getDevFormatFromString = deviceFormat.Substring(0, nSeparatorPos - 2);
                    }
                    // A date part matching none of the five patterns leaves bDate true with
                    // dateMask empty.
                    if (getDevFormatFromString == "%Y_%m_%d")
                    {
                        dateMask = "yyyy_MM_dd";
                    }
                    else if (getDevFormatFromString == "%y_%m_%d")
                    {
                        dateMask = "yy_MM_dd";
                    }
                    else if (getDevFormatFromString == "%m_%d")
                    {
                        dateMask = "MM_dd";
                    }
                    else if (getDevFormatFromString == "%y")
                    {
                        dateMask = "yy";
                    }
                    else if (getDevFormatFromString == "%Y")
                    {
                        dateMask = "yyyy";
                    }
                }
            }
        }
        /// <summary>
        /// Writes the date tokens first, then each enabled time token preceded by '_'.
        /// </summary>
        public static string GenerateDeviceDateTimeFormat(string dateMask, bool bDate, bool bHours, bool bMinutes, bool bSeconds)
        {
            StringBuilder objBuilder = new StringBuilder();
            if (bDate)
            {
                if (dateMask == "yyyy_MM_dd")
                {
                    objBuilder.Append("%Y_%m_%d");
                }
                else if (dateMask == "yy_MM_dd")
                {
                    objBuilder.Append("%y_%m_%d");
                }
                else if (dateMask == "MM_dd")
                {
                    objBuilder.Append("%m_%d");
                }
                else if (dateMask == "yyyy")
                {
                    objBuilder.Append("%Y");
                }
                else if (dateMask == "yy")
                {
                    objBuilder.Append("%y");
                }
            }
            if (bHours)
            {
                objBuilder.Append("_%H");
            }
            if (bMinutes)
            {
                objBuilder.Append("_%M");
            }
            if (bSeconds)
            {
                objBuilder.Append("_%S");
            }
            string result = objBuilder.ToString();
            // Trimming '_' removes the leading separator left when no date is written. Example:
            // hours and minutes alone give "_%H_%M", which trims to "%H_%M".
            char[] charSeparator = new char[2] { '_', ' ' };
            return result.Trim(charSeparator);
        }
        public static string GenerateFileName(string fileName, string dateMask, bool bDate, bool bHours, bool bMinutes, bool bSeconds)
        {
            // The mask and tokens are appended as text, not applied to a time. Example: "rec" with
            // mask "MM_dd" and hours gives "rec_MM_dd_hh.wmv".
            StringBuilder objBuilder = new StringBuilder(fileName);
            if (bDate)
            {
                objBuilder.AppendFormat("_{0}", dateMask); 
            }
            if (bHours)
            {
                objBuilder.Append("_hh");
            }
            if (bMinutes)
            {
                objBuilder.Append("_mm");
            }
            if (bSeconds)
            {
                objBuilder.Append("_ss");
            }
            objBuilder.Append(Extension);
            return objBuilder.ToString();
        }
    }
}
