/*
 * Defines, as constants, the element, attribute and request names used to build the documents sent
 * to the scheduler and to read its results. They are grouped by role. Some strings serve two
 * roles: Request names the root element of every request and also the attribute carrying the
 * request's name, as CreateRequest shows. Task is both the element and the attribute of a task's
 * object string. Element names are matched case-insensitively by XmlRequest.IsElement.
 */
using System;

namespace SLGraphClient
{
    /// <summary>
    /// Element, attribute and request names of the messages exchanged with the scheduler; they are
    /// the names the scheduler (017) and the wrapper (018) read.
    /// </summary>
    internal static class XmlTags
    {
        // elements
        internal const string Request = "Request";
        /// <summary>
        /// GetResult returns the first element with this name from a reply. When there is none, or
        /// the reply is not valid XML, it returns a new empty Result.
        /// </summary>
        internal const string Result = "Result";
        internal const string GraphScheduler = "GraphScheduler";
        internal const string Schedule = "Schedule";
        /// <summary>
        /// Also used as the attribute name in SLGTask's object string.
        /// </summary>
        internal const string Task = "Task";
        internal const string TaskTimeDesc = "TaskTimeDesc";
        internal const string Server = "Server";
        internal const string Graph = "Graph";
        internal const string InputDevice = "InputDevice";
        /// <summary>
        /// SLGSplicer's constructor turns children with this name into output programs.
        /// </summary>
        internal const string OutputDevice = "OutputDevice";
        internal const string Program = "Program";
        internal const string OutputProgram = "OutputProgram";
        internal const string Stream = "Stream";
        /// <summary>
        /// SLGStream.UpdateSubstreams builds a substream for each child with this name.
        /// </summary>
        internal const string Substream = "Substream";
        internal const string Encoder = "Encoder";
        /// <summary>
        /// Passed with the splicer's Id to the graph to build the splicer's object string.
        /// </summary>
        internal const string Splicer = "Splicer";
        internal const string Video = "Video";
        internal const string Audio = "Audio";
        /// <summary>
        /// Read as child XML for a splicer's configuration and a substream's encoder settings.
        /// </summary>
        internal const string Settings = "Settings";
        internal const string Log = "Log";

        // attributes
        internal const string Id = "Id";
        internal const string Name = "Name";
        internal const string Address = "Address";
        internal const string State = "State";
        internal const string Number = "Number";
        /// <summary>
        /// Read as an unsigned attribute on streams and substreams. A stream built from XML copies
        /// it into Id.
        /// </summary>
        internal const string PID = "PID";
        internal const string PIDPCR = "PIDPCR";
        internal const string Type = "Type";
        internal const string Language = "Language";
        /// <summary>
        /// Only the value "1" marks a stream as used.
        /// </summary>
        internal const string Use = "Use";
        /// <summary>
        /// This and the next two are parsed with TryParse and become 0 when absent or invalid.
        /// ServiceType and IsRunning are parsed into bytes.
        /// </summary>
        internal const string IsScrambled = "IsScrambled";
        internal const string ServiceType = "ServiceType";
        internal const string IsRunning = "IsRunning";
        /// <summary>
        /// An integer code whose high byte gives the kind, compared as value &amp; 0xFF00.
        /// </summary>
        internal const string StreamInfo = "StreamInfo";
        internal const string DisplayName = "DisplayName";
        internal const string FilterName = "FilterName";
        internal const string TypeDevice = "TypeDevice";
        internal const string SubtypeDevice = "SubtypeDevice";
        /// <summary>
        /// Carries the settings text in a SetConfiguration request and in a GetConfiguration
        /// result.
        /// </summary>
        internal const string Configuration = "Configuration";
        /// <summary>
        /// Attribute of a GetStatistics result. When it is absent, the statistics come back null.
        /// </summary>
        internal const string Statistics = "Statistics";
        internal const string Preset = "Preset";
        internal const string Changed = "Changed";
        internal const string Save = "Save";
        internal const string StartTime = "StartTime";
        internal const string StopTime = "StopTime";
        internal const string Daily = "Daily";
        internal const string Weekly = "Weekly";
        internal const string DayOfWeek = "DayOfWeek";
        internal const string Time = "Time";
        internal const string Details = "Details";

        // requests
        internal const string SetConfiguration = "SetConfiguration";
        internal const string GetConfiguration = "GetConfiguration";
        /// <summary>
        /// Together with GetConfiguration, a request sent with no extra attributes. The answer is
        /// read from the Result element.
        /// </summary>
        internal const string GetStatistics = "GetStatistics";
        internal const string ListServers = "ListServers";
        internal const string ListTasks = "ListTasks";
        internal const string CreateTask = "CreateTask";
        internal const string DeleteTask = "DeleteTask";
        internal const string AddTask = "AddTask";
        internal const string ModifyTask = "ModifyTask";
        internal const string RemoveTask = "RemoveTask";
        /// <summary>
        /// Sent by SLGTask.AddGraph with Graph and Server attributes holding the graph's name and
        /// its server's name.
        /// </summary>
        internal const string AddGraph = "AddGraph";
        internal const string ListGraphs = "ListGraphs";
        internal const string CreateGraph = "CreateGraph";
        internal const string DeleteGraph = "DeleteGraph";
        internal const string LoadGraph = "LoadGraph";
        internal const string ListInputDevices = "ListInputDevices";
        internal const string ListOutputDevices = "ListOutputDevices";
        internal const string ListEncoders = "ListEncoders";
        internal const string GetEncoderConfig = "GetEncoderConfig";
        internal const string ListSplicers = "ListSplicers";
        internal const string GetState = "GetState";
        internal const string GetLog = "GetLog";
        internal const string BeginConfigure = "BeginConfigure";
        internal const string EndConfigure = "EndConfigure";
        internal const string CheckChanges = "CheckChanges";
        internal const string ParseProgram = "ParseProgram";
        internal const string ListProgram = "ListProgram";
        internal const string AddInputDevice = "AddInputDevice";
        internal const string RemoveInputDevice = "RemoveInputDevice";
        internal const string AddOutputDevice = "AddOutputDevice";
        internal const string RemoveOutputDevice = "RemoveOutputDevice";
        internal const string AddProgram = "AddProgram";
        internal const string RemoveProgram = "RemoveProgram";
        internal const string AddOutputProgram = "AddOutputProgram";
        internal const string GetStreamsInfo = "GetStreamsInfo";
    }
}
