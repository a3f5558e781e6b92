using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using PlayerInfoPluginNS;
using TablesManagerNS;
using TitlePluginsInterfaces;

namespace PlayersInfoPluginNS
{
    /// <summary>
    /// The players title window: PlayerInfoPluginNS's card window (Team_* params, game info texts,
    /// the three storyboards) with one set of elements per player: every column of the n-th
    /// player (n from 1) goes to the element Player{n}_{column}, a TextBlock, or an Image for a
    /// picture file such as Player{n}_Photo.
    /// </summary>
    public class PlayersInfoWindow : PlayerInfoWindow
    {
        private static readonly string[] s_playerTexts = { "Name", "ShortName", "Number", "Role" };

        private readonly PlayersInfoPlugin m_plugin;

        public PlayersInfoWindow(PlayersInfoPlugin plugin)
            : base(plugin)
        {
            m_plugin = plugin;
        }

        public void SetPlayerParam(TablesManager.PlayerDesc player, int index)
        {
            foreach (KeyValuePair<string, string> column in player.KeyValueDict)
            {
                string name = string.Format("Player{0}_{1}", index, column.Key);
                if (Images.ContainsKey(name))
                {
                    SetImage(name, m_plugin.GetFullPath(column.Value));
                }
                else
                {
                    SetTextBlockText(name, column.Value);
                }
            }
        }

        /// <summary>
        /// The card's check of mainCanvas and the storyboards, with the elements of the plug-in's
        /// PlayersCount players in place of the card's team and player elements (all optional).
        /// </summary>
        protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            base.CheckXamlInternal(fileName, absentElements, out state);
            absentElements.RemoveAll(e => e.Description.Contains("x:Name='Player") || e.Description.Contains("x:Name='Team"));

            UserControl top;
            using (FileStream stream = File.OpenRead(fileName))
                top = XamlReader.Load(stream, new ParserContext { BaseUri = new System.Uri(Path.GetFullPath(fileName)) }) as UserControl;
            if (top == null)
            {
                return;
            }
            state = CheckPlayerSlots(top, m_plugin.PlayersCount, s_playerTexts, absentElements);
        }
    }
}
