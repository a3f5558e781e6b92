// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the standard template
// parameters of the newer plug-ins (game info and both teams' columns from the game database).
using System.Collections.Generic;
using TablesManagerNS;

namespace TitlePluginsInterfaces
{
    public static class TitleWindowHelper
    {
        /// <summary>Adds (or replaces) a parameter; a value shown by an Image is a file of the project.</summary>
        public static void AddXamlParam(TitlePluginBase plugin, ITitleParamsWindow window,
            Dictionary<string, string> xamlParams, string name, string value)
        {
            xamlParams[name] = window != null && plugin != null && window.IsImageParam(name)
                ? plugin.GetFullPath(value)
                : value;
        }
    }

    /// <summary>
    /// Game info keys as they are; each team's columns as Team_{1|2}_{column} (team 1 = database
    /// team 0); the chosen team's columns also as Team_{column}. A parameter already given stays.
    /// Loads the game info (keeping keys already loaded) and the teams first.
    /// </summary>
    public class StandartXamlParamsSource
    {
        private readonly TablesManager _tableManager;
        private readonly TitlePluginBase _plugin;

        public StandartXamlParamsSource(TablesManager tableManager, TitlePluginBase plugin)
        {
            _tableManager = tableManager;
            _plugin = plugin;
        }

        public void LoadAndPrepareParams(ITitleParamsWindow window, string teamBaseId, Dictionary<string, string> xamlParams)
        {
            _tableManager.LoadGameInfo(false);
            _tableManager.LoadTeamInfo2();
            foreach (KeyValuePair<string, string> info in _tableManager.GameInfoDict)
            {
                Add(window, xamlParams, info.Key, info.Value);
            }
            Dictionary<string, Dictionary<string, string>> teams = new Dictionary<string, Dictionary<string, string>>();
            _tableManager.GetTeamsInfoWithIDs(teams);
            foreach (KeyValuePair<string, Dictionary<string, string>> team in teams)
            {
                string xamlId = team.Key == Constants.s_team1BaseId ? Constants.s_team1XamlId
                    : team.Key == Constants.s_team2BaseId ? Constants.s_team2XamlId : null;
                foreach (KeyValuePair<string, string> column in team.Value)
                {
                    if (xamlId != null)
                    {
                        Add(window, xamlParams, string.Format("Team_{0}_{1}", xamlId, column.Key), column.Value);
                    }
                    if (team.Key == teamBaseId)
                    {
                        Add(window, xamlParams, string.Format("Team_{0}", column.Key), column.Value);
                    }
                }
            }
        }

        private void Add(ITitleParamsWindow window, Dictionary<string, string> xamlParams, string name, string value)
        {
            if (!xamlParams.ContainsKey(name))
            {
                TitleWindowHelper.AddXamlParam(_plugin, window, xamlParams, name, value);
            }
        }
    }
}
