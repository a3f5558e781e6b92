using PlayerInfoPluginNS;

namespace ReplacePluginNS
{
    /// <summary>
    /// The replace plug-in's title window: the player card of PlayerInfoPluginNS (same template
    /// names and storyboards); the replacements are set on it through SetTextBlockText.
    /// </summary>
    public class ReplaceWindow : PlayerInfoWindow
    {
        public ReplaceWindow(ReplacePlugin plugin)
            : base(plugin)
        {
        }
    }
}
