// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces), which can't be had: the
// contracts between the host and its title plug-ins, with only the members the plug-ins use.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace TitlePluginsInterfaces
{
    /// <summary>Marks the class of a plug-in assembly that the host creates.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class IsTitlePluginAttribute : Attribute
    {
    }

    public delegate void OnTitleAnimationErrorHandler(object sender, Exception e);
    public delegate void OnTitleAnimationStateHandler(object sender);
    public delegate void OnTitleAnimationPauseHandler(object sender, bool bPause, int atFrameNumber);
    public delegate void OnTitleAnimationStopAtFrameHandler(object sender, int atFrameNumber);
    public delegate void OnTitleAnimationFIFOStopHandler(object sender, bool bStop, int atFrameNumber);

    /// <summary>Result of a template check: Good/Ok/OK = all present, Ok/Warning = an optional
    /// element is missing, Error = a critical one is missing.</summary>
    public enum PluginState
    {
        None,
        Invalid,
        Ready,
        Good,
        Ok,
        OK = Ok,
        Warning,
        Error
    }

    public interface ITitlePlugin
    {
        string Description { get; }
        string Name { get; }
        bool FullScreenTitle { get; }
        bool SupportedMultithreading { get; }
        bool SupportedRunTimeConfig { get; }

        event OnTitleAnimationErrorHandler OnTitleAnimationError;
        event OnTitleAnimationStateHandler OnTitleAnimationStopped;
        event OnTitleAnimationStateHandler OnTitleAnimationRun;
        event OnTitleAnimationStateHandler OnTitleAnimationRunning;
        event OnTitleAnimationStateHandler OnTitleAnimationStopping;

        void Initialize(int processorsNum, int fifoSize);
        void Deinitialize();
        void GetFifo(out Fifo fifo);
        void Start();
        void Stop();
        void Abort();

        void Load(XmlElement pluginElement);
        void Save(XmlElement pluginElement);
        void SetXAML(string fileName);

        void ShowConfigDialog(Window owner, out bool bOk);
        void ShowRunTimeConfigDialog(Window owner, bool bOnStart, out bool bOk);

        void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj);
        void SetCurrentProjectPath(string projPath);
    }

    public interface ITitlePlugin2 : ITitlePlugin
    {
        void CheckXAML(List<AbsentElementDesc> elements, out PluginState state);
        void GetXamlFile(out string fileName);
    }

    public interface ITitlePlugin3 : ITitlePlugin2
    {
        event OnTitleAnimationPauseHandler OnTitleAnimationPaused;
        event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;

        void SetDataObject(ITitleDataObject obj);
    }

    /// <summary>A plug-in that can take its FIFO from the host's pool.</summary>
    public interface IFifoPoolUser
    {
        bool UseFifoPool { get; }
        void SetFifoPool(FifoPool fifoPool);
        void GetFifoPool(out FifoPool fifoPool);
        void ReleaseFifo();
    }

    public interface ITitlePlugin4 : ITitlePlugin3, IFifoPoolUser
    {
    }

    public interface ITitlePluginWithPreview
    {
        /// <summary>parent.Content is a Canvas; the template goes into its first Viewbox.</summary>
        void ShowPreview(UserControl parent);
        void HidePreview();
        bool IsShowPreview();
    }

    /// <summary>The host's player selection.</summary>
    public interface ITitleDataObject
    {
        void GetSelectedPlayers(List<PlayerDesc> players);
        void GetSelectedPlayers(List<PlayerDesc> players, Type pluginType);
        void GetSelectedPlayers(List<PlayerDesc> players, Type pluginType, Guid selectionId);
        void RegisterType(TypeDesc typeDesc);
    }

    public interface ITitleDataObjectUser
    {
        void SetDataObject(ITitleDataObject obj);
    }

    public interface ITimerUser
    {
        void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj);
    }

    public interface IXamlChecker
    {
        void CheckXAML(List<AbsentElementDesc> elements, out PluginState state);
        void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state);
    }

    public interface ITitlePluginWithShortCut
    {
        void ProcessShortCut(ShortCutKey key);
        void GetSupportedShortCuts(List<Tuple<string, ShortCutKey>> keys);
    }

    /// <summary>Where a plug-in writes its log lines.</summary>
    public interface ITitleLogger
    {
        void LogText(string text);
    }

    /// <summary>A title window whose named elements take parameters (TitleWindowHelper).</summary>
    public interface ITitleParamsWindow
    {
        /// <summary>True when the parameter of this name is shown by an Image (its value is a file).</summary>
        bool IsImageParam(string name);
    }

    public sealed class ShortCutKey : IEquatable<ShortCutKey>
    {
        public ShortCutKey(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; private set; }
        public ModifierKeys Modifiers { get; private set; }

        public bool Equals(ShortCutKey other)
        {
            return other != null && other.Key == Key && other.Modifiers == Modifiers;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ShortCutKey);
        }

        public override int GetHashCode()
        {
            return ((int)Key << 8) ^ (int)Modifiers;
        }

        public static bool operator ==(ShortCutKey a, ShortCutKey b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(ShortCutKey a, ShortCutKey b)
        {
            return !(a == b);
        }
    }

    /// <summary>One element a template check looked for.</summary>
    public class AbsentElementDesc
    {
        public AbsentElementDesc(string description, bool present, bool critical)
        {
            Description = description;
            Present = present;
            Critical = critical;
        }

        public string Description { get; private set; }
        public bool Present { get; private set; }
        public bool Critical { get; private set; }
    }

    /// <summary>A player selected in the host.</summary>
    public class PlayerDesc
    {
        public int TeamId { get; set; }
        public int PlayerNumber { get; set; }
    }

    /// <summary>A plug-in type registered with the host's selection.</summary>
    public class TypeDesc
    {
        public string FriendlyName { get; set; }
        public Type Type { get; set; }
        public int MaxSelectedPlayers { get; set; }
        public Guid TypeId { get; set; }
    }

    public class TitlePluginException : Exception
    {
        public TitlePluginException(string message)
            : base(message)
        {
        }

        public TitlePluginException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    public static class Constants
    {
        /// <summary>Duration of one frame, ms (50 frames a second).</summary>
        public const int s_frameDuration = 20;
        /// <summary>Team ids in the game database.</summary>
        public const string s_team1BaseId = "0";
        public const string s_team2BaseId = "1";
        /// <summary>Team numbers in template names.</summary>
        public const string s_team1XamlId = "1";
        public const string s_team2XamlId = "2";
    }
}

namespace TitlePluginsInterfaces.Interfaces
{
    /// <summary>Namespace of the newer plug-in interfaces; they are declared in TitlePluginsInterfaces.</summary>
    internal static class NamespaceMarker
    {
    }
}
