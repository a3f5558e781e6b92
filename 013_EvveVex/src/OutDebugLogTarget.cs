/*
 * A log target that writes each event to the debug output. The first line holds the application
 * title, local time, parent id, id, kind and parent duration. The second line holds the location
 * and the default message text.
 */
using Common;

namespace EvveVex // begin Logger
{
    // vystup do debugovaci konzole

    public class OutDebugLogTarget : LogTarget
    {
        public override void Add(LogEvent e)
        {
            OutDebugString.Format(
                        "{0} {1} {2} {3} {4} {5} \n{6} {7}",
                      AppInfo.DefaultTitle,
                      e.Time.ToLocalTime().MsString(),
                      e.ParentId.ToString(),
                      e.Id.ToString(),
                      e.Kind.ToString(),
                      e.ParentDuration.MsString(),
                      e.Location,
                      e.Message.Default);
        }
    }
}
