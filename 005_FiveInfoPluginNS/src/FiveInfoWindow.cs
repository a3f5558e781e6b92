using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using PlayerInfoPluginNS;
using TitlePluginsInterfaces;

namespace FiveInfoPluginNS
{
    /// <summary>
    /// The line-up title window: the team part of PlayerInfoPluginNS's player card (TeamName,
    /// TeamShortName, TeamLogo, Team_* params, the three storyboards) plus TeamRegion and one set
    /// of player elements per slot, named Player{n}_Name, Player{n}_ShortName, Player{n}_Role,
    /// Player{n}_ShortRole, Player{n}_Number (TextBlocks) and Player{n}_Photo (Image), n = slot + 1.
    /// </summary>
    public class FiveInfoWindow : PlayerInfoWindow
    {
        private static readonly string[] s_slotTexts = { "Name", "ShortName", "Role", "ShortRole", "Number" };

        private readonly FiveInfoPlugin m_plugin;

        public FiveInfoWindow(FiveInfoPlugin plugin)
            : base(plugin)
        {
            m_plugin = plugin;
        }

        public string TeamRegion
        {
            set { SetTextBlockText("TeamRegion", value); }
        }

        /// <summary>Shows one player in slot (0-based).</summary>
        public void setPlayersParams(int slot, string fullName, string shortName, string role, string photo, string shortRole, string number)
        {
            string prefix = string.Format("Player{0}_", slot + 1);
            SetTextBlockText(prefix + "Name", fullName);
            SetTextBlockText(prefix + "ShortName", shortName);
            SetTextBlockText(prefix + "Role", role);
            SetTextBlockText(prefix + "ShortRole", shortRole);
            SetTextBlockText(prefix + "Number", number);
            SetImage(prefix + "Photo", photo);
        }

        /// <summary>
        /// The player card's check (team, mainCanvas, storyboards), with the slots of the plug-in's
        /// PlayersCount in place of the single player's elements; TeamRegion and the slots are optional.
        /// </summary>
        protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            base.CheckXamlInternal(fileName, absentElements, out state);
            absentElements.RemoveAll(e => e.Description.Contains("x:Name='Player"));

            UserControl top;
            using (FileStream stream = File.OpenRead(fileName))
                top = XamlReader.Load(stream, new ParserContext { BaseUri = new System.Uri(Path.GetFullPath(fileName)) }) as UserControl;
            if (top == null)
            {
                return;
            }
            absentElements.Add(new AbsentElementDesc("<TextBlock x:Name='TeamRegion' />", top.FindName("TeamRegion") is TextBlock, false));
            state = CheckPlayerSlots(top, m_plugin.PlayersCount, s_slotTexts, absentElements);
        }
    }
}
