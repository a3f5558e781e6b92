/*
 * Exposes UI strings that are looked up by key in the application's resources on every read.
 */
using System.Windows;

namespace RemultiplexerSimpleNS
{
    class StringResources
    {
        /// <summary>
        /// FindResource throws when the key is missing and the cast throws when the resource is not
        /// a string, so callers get no fallback text.
        /// </summary>
        internal static string Scheduler_UnableToConnect
        {
            get
            {
                return (string)Application.Current.FindResource("Scheduler_UnableToConnect");
            }
        }
        internal static string DeviceManager_NotConnected
        {
            get
            {
                return (string)Application.Current.FindResource("DeviceManager_NotConnected");
            }
        }
        internal static string DeviceManager_Graph_UnableToCreateProcessing
        {
            get
            {
                return (string)Application.Current.FindResource("DeviceManager_Graph_UnableToCreateProcessing");
            }
        }
        internal static string ProgramDescription
        {
            get
            {
                return (string)Application.Current.FindResource("ProgramDescription");
            }
        }
    }
}
