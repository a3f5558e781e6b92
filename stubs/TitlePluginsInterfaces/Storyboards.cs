// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the storyboard descriptions and
// states that the newer title windows (TitleWindowBase<TSb>) and plug-ins (TitlePluginBaseExt) use.
using System.Windows.Media.Animation;

namespace TitlePluginsInterfaces
{
    /// <summary>A storyboard resource of the template and the type it plays.</summary>
    public class StoryboardDesc<TSb>
    {
        public StoryboardDesc(string resourceName, TSb type, bool required)
        {
            ResourceName = resourceName;
            Type = type;
            Required = required;
        }

        public string ResourceName { get; private set; }
        public TSb Type { get; private set; }
        public bool Required { get; private set; }
        /// <summary>The storyboard found in the loaded template, or null.</summary>
        public Storyboard Sb { get; set; }
    }

    /// <summary>What one storyboard channel plays now.</summary>
    public class StoryboardState<TSb>
    {
        public TSb SbType;
        public object Tag;
        public int CurrFrame;
        public int DurationInFrames;
        public HandoffBehavior Behavior = HandoffBehavior.SnapshotAndReplace;
    }

    /// <summary>A storyboard waiting in a channel's queue.</summary>
    public class QueuedStoryboard<TSb>
    {
        public QueuedStoryboard(TSb sbType, object tag)
        {
            SbType = sbType;
            Tag = tag;
        }

        public TSb SbType { get; private set; }
        public object Tag { get; private set; }
    }
}
