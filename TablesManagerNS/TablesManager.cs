using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using FensaZo;

namespace TablesManagerNS
{
    /// <summary>
    /// The title plug-ins' data layer: a net.tcp client of the game database service
    /// (FensaZo.IDataBaseManager) that keeps the teams, players and game info it reads. Without a
    /// channel, or when the service answers nothing (no database file), a load leaves empty data.
    /// </summary>
    public class TablesManager
    {
        /// <summary>
        /// One Players row: the usual columns by name, and every column in KeyValueDict.
        /// </summary>
        public class PlayerDesc
        {
            public string Name { get; set; }
            public string ShortName { get; set; }
            public string Number { get; set; }
            public string Role { get; set; }
            public string Photo { get; set; }
            public Dictionary<string, string> KeyValueDict { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        #region private members

        private static string IdColumnName = "ID";
        private static string NameColumnName = "Name";
        private static string ShortNameColumnName = "ShortName";
        private static string LogoColumnName = "Logo";
        private static string CityColumnName = "City";
        private static string TeamsTableName = "Teams";

        private static string TeamIdColumnName = "TeamID";
        private static string NumberColumnName = "Number";
        private static string PosColumnName = "Pos";
        private static string RoleColumnName = "Role";
        private static string PhotoColumnName = "Photo";
        private static string PlayersTableName = "Players";

        private static string KeyColumnName = "Key";
        private static string ValueColumnName = "Value";
        private static string GameInfoTableName = "GameInfo";

        // Team ids of the two teams that the database writer gives them.
        private static string Team1Id = "0";
        private static string Team2Id = "1";

        private ChannelFactory<IDataBaseManager> m_channelFactory;
        private IDataBaseManager m_dataBaseMgr;
        private string m_dataBaseAddress = @"net.tcp://localhost:4765/SLSportDataBase/";

        private List<Dictionary<string, string>> m_teams = new List<Dictionary<string, string>>();
        private List<PlayerDesc> m_players = new List<PlayerDesc>();
        private Dictionary<string, string> m_gameInfoDict = new Dictionary<string, string>();

        private string m_teamName = string.Empty;
        private string m_teamId = string.Empty;
        private string m_teamLogo = string.Empty;
        private string m_teamShortName = string.Empty;
        // The team whose players GetPlayers, GetPlayersByPos and GetPlayerByNumber return: the
        // current team by name, or the one last given to LoadPlayersInfoByTeamId.
        private string m_playersTeamId = string.Empty;

        #endregion

        #region public members

        public string DataBaseAddress
        {
            get { return m_dataBaseAddress; }
            set { m_dataBaseAddress = value; }
        }

        public bool Created
        {
            get { return m_dataBaseMgr != null; }
        }

        /// <summary>
        /// The current team. Setting it selects that team's row among the loaded teams.
        /// </summary>
        public string TeamName
        {
            get { return m_teamName; }
            set
            {
                m_teamName = value;
                SelectCurrentTeam();
            }
        }

        public string TeamID
        {
            get { return m_teamId; }
        }

        public string TeamLogo
        {
            get { return m_teamLogo; }
        }

        public string TeamShortName
        {
            get { return m_teamShortName; }
        }

        /// <summary>
        /// GameInfo's Key/Value pairs, as LoadGameInfo last read them.
        /// </summary>
        public Dictionary<string, string> GameInfoDict
        {
            get { return m_gameInfoDict; }
        }

        #endregion

        #region connection

        public void CreateDatabaseMgr()
        {
            // Drops any earlier channel first, so calling this again after changing
            // DataBaseAddress reconnects to the new address.
            FreeDatabaseMgr();

            Uri address = new Uri(m_dataBaseAddress);
            NetTcpBinding tcpBinding = new NetTcpBinding();

            // A query result arrives as one XML string, so the string length, message size and
            // buffer limits are raised together.
            tcpBinding.ReaderQuotas.MaxStringContentLength = 1000000;
            tcpBinding.MaxReceivedMessageSize = 1000000;
            tcpBinding.MaxBufferSize = 1000000;

            m_channelFactory = new ChannelFactory<IDataBaseManager>(tcpBinding, new EndpointAddress(address));
            m_channelFactory.Open();

            m_dataBaseMgr = m_channelFactory.CreateChannel();
        }

        public void FreeDatabaseMgr()
        {
            try
            {
                if (m_channelFactory != null &&
                    m_channelFactory.State != CommunicationState.Faulted &&
                    m_channelFactory.State != CommunicationState.Closed &&
                    m_channelFactory.State != CommunicationState.Closing)
                {
                    m_channelFactory.Close();
                }
            }
            catch
            { }
            finally
            {
                m_dataBaseMgr = null;
                m_channelFactory = null;
            }
        }

        #endregion

        #region loading

        /// <summary>
        /// Teams (with the current team), all players and the game info.
        /// </summary>
        public void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayers();
            LoadGameInfo();
        }

        /// <summary>
        /// All team rows, then the current team's ID, logo and short name from the TeamName row.
        /// </summary>
        public void LoadTeamInfo()
        {
            LoadTeamInfo2();
            SelectCurrentTeam();
        }

        /// <summary>
        /// All team rows, for the lookups by id and by name.
        /// </summary>
        public void LoadTeamInfo2()
        {
            m_teams = Select(string.Format("SELECT * FROM {0}", TeamsTableName));
        }

        /// <summary>
        /// Both teams and all their players.
        /// </summary>
        public void LoadPlayersInfo()
        {
            LoadTeamInfo2();
            LoadPlayers();
        }

        /// <summary>
        /// Reads the players and makes the team with this id the one whose players are returned.
        /// </summary>
        public void LoadPlayersInfoByTeamId(string teamId)
        {
            LoadPlayers();
            m_playersTeamId = teamId;
        }

        /// <summary>
        /// Reads GameInfo into GameInfoDict. With bClear false, keys that the table no longer holds
        /// stay in the dictionary.
        /// </summary>
        public void LoadGameInfo(bool bClear = true)
        {
            List<Dictionary<string, string>> rows = Select(string.Format("SELECT * FROM {0}", GameInfoTableName));
            if (bClear)
            {
                m_gameInfoDict.Clear();
            }
            foreach (Dictionary<string, string> row in rows)
            {
                m_gameInfoDict[GetValue(row, KeyColumnName)] = GetValue(row, ValueColumnName);
            }
        }

        #endregion

        #region queries

        public void GetTeams(List<string> teams)
        {
            teams.Clear();
            foreach (Dictionary<string, string> team in m_teams)
            {
                teams.Add(GetValue(team, NameColumnName));
            }
        }

        /// <summary>
        /// The current team's players.
        /// </summary>
        public void GetPlayers(List<PlayerDesc> players)
        {
            players.Clear();
            players.AddRange(m_players.FindAll(IsOfPlayersTeam));
        }

        /// <summary>
        /// The current team's players whose Pos is pos; the list is cleared first.
        /// </summary>
        public void GetPlayersByPos(int pos, List<PlayerDesc> players)
        {
            players.Clear();
            foreach (PlayerDesc player in m_players.FindAll(IsOfPlayersTeam))
            {
                int playerPos;
                if (int.TryParse(GetValue(player.KeyValueDict, PosColumnName), out playerPos) && playerPos == pos)
                {
                    players.Add(player);
                }
            }
        }

        /// <summary>
        /// The current team's player with this number, or null.
        /// </summary>
        public bool GetPlayerByNumber(string number, out PlayerDesc player)
        {
            player = m_players.Find(p => IsOfPlayersTeam(p) && string.Compare(p.Number, number, true) == 0);
            return player != null;
        }

        /// <summary>
        /// Fills name, short name, logo, region (City) and every column of the team with this id.
        /// When there is none, the arguments keep their values and the result is false.
        /// </summary>
        public bool GetTeamInfoById(string teamId, ref string teamName, ref string teamShortName, ref string teamLogo, ref string teamRegion, Dictionary<string, string> teamParams)
        {
            Dictionary<string, string> team = m_teams.Find(t => GetValue(t, IdColumnName) == teamId);
            if (team == null)
            {
                return false;
            }
            teamName = GetValue(team, NameColumnName);
            teamShortName = GetValue(team, ShortNameColumnName);
            teamLogo = GetValue(team, LogoColumnName);
            teamRegion = GetValue(team, CityColumnName);
            CopyColumns(team, teamParams);
            return true;
        }

        /// <summary>
        /// Fills short name, id, logo, region (City) and every column of the team with this name;
        /// empty strings and false when there is none.
        /// </summary>
        public bool GetTeamInfoByName(string teamName, out string teamShortName, out string teamId, out string teamLogo, out string teamRegion, Dictionary<string, string> teamParams)
        {
            teamShortName = teamId = teamLogo = teamRegion = string.Empty;
            Dictionary<string, string> team = m_teams.Find(t => GetValue(t, NameColumnName) == teamName);
            if (team == null)
            {
                return false;
            }
            teamShortName = GetValue(team, ShortNameColumnName);
            teamId = GetValue(team, IdColumnName);
            teamLogo = GetValue(team, LogoColumnName);
            teamRegion = GetValue(team, CityColumnName);
            CopyColumns(team, teamParams);
            return true;
        }

        /// <summary>
        /// All loaded players, keyed by their TeamID.
        /// </summary>
        public void GetPlayersWithTeamIds(Dictionary<string, List<PlayerDesc>> players)
        {
            players.Clear();
            foreach (PlayerDesc player in m_players)
            {
                string teamId = GetValue(player.KeyValueDict, TeamIdColumnName);
                if (!players.ContainsKey(teamId))
                {
                    players.Add(teamId, new List<PlayerDesc>());
                }
                players[teamId].Add(player);
            }
        }

        /// <summary>
        /// Every column of every loaded team, keyed by the team's ID.
        /// </summary>
        public void GetTeamsInfoWithIDs(Dictionary<string, Dictionary<string, string>> teams)
        {
            teams.Clear();
            foreach (Dictionary<string, string> team in m_teams)
            {
                teams[GetValue(team, IdColumnName)] = new Dictionary<string, string>(team);
            }
        }

        /// <summary>
        /// Each team's goal event value ("n_n_n", one number a period), read as the background
        /// plug-in reads the score; empty when there is none or the connection is lost.
        /// </summary>
        public void GetTeamsGoals(out string team1Goals, out string team2Goals)
        {
            team1Goals = team2Goals = string.Empty;
            try
            {
                foreach (Dictionary<string, string> row in Select("SELECT e.Player2 as Goals, p.TeamID as TeamId FROM GameEvent e JOIN Players p WHERE e.Type = 1 AND e.Player1 = p.TeamID GROUP BY p.TeamID"))
                {
                    if (GetValue(row, "TeamId") == Team1Id)
                    {
                        team1Goals = GetValue(row, "Goals");
                    }
                    else if (GetValue(row, "TeamId") == Team2Id)
                    {
                        team2Goals = GetValue(row, "Goals");
                    }
                }
            }
            catch (CommunicationException)
            {
                //lost connection.
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Runs a select through the service and returns its rows as column/value pairs; no rows
        /// without a channel or when the service returns nothing.
        /// </summary>
        private List<Dictionary<string, string>> Select(string sqlCommandText)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            if (m_dataBaseMgr == null)
            {
                return rows;
            }
            string outString = m_dataBaseMgr.executeSelectCommand(sqlCommandText);
            if (string.IsNullOrEmpty(outString))
            {
                return rows;
            }
            DataSet resultDataSet = new DataSet();
            resultDataSet.ReadXml(new StringReader(outString));
            if (resultDataSet.Tables.Count == 0)
            {
                return rows;
            }
            DataTable table = resultDataSet.Tables[0];
            foreach (DataRow currentRow in table.Rows)
            {
                Dictionary<string, string> row = new Dictionary<string, string>();
                foreach (DataColumn column in table.Columns)
                {
                    row[column.ColumnName] = currentRow[column].ToString();
                }
                rows.Add(row);
            }
            return rows;
        }

        private void LoadPlayers()
        {
            m_players = Select(string.Format("SELECT * FROM {0}", PlayersTableName)).ConvertAll(row => new PlayerDesc
            {
                Name = GetValue(row, NameColumnName),
                ShortName = GetValue(row, ShortNameColumnName),
                Number = GetValue(row, NumberColumnName),
                Role = GetValue(row, RoleColumnName),
                Photo = GetValue(row, PhotoColumnName),
                KeyValueDict = row
            });
        }

        private void SelectCurrentTeam()
        {
            Dictionary<string, string> team = m_teams.Find(t => GetValue(t, NameColumnName) == m_teamName);
            m_teamId = team == null ? string.Empty : GetValue(team, IdColumnName);
            m_teamLogo = team == null ? string.Empty : GetValue(team, LogoColumnName);
            m_teamShortName = team == null ? string.Empty : GetValue(team, ShortNameColumnName);
            m_playersTeamId = m_teamId;
        }

        private bool IsOfPlayersTeam(PlayerDesc player)
        {
            return GetValue(player.KeyValueDict, TeamIdColumnName) == m_playersTeamId;
        }

        private static void CopyColumns(Dictionary<string, string> row, Dictionary<string, string> target)
        {
            foreach (KeyValuePair<string, string> column in row)
            {
                target[column.Key] = column.Value;
            }
        }

        private static string GetValue(Dictionary<string, string> row, string columnName)
        {
            string value;
            return row.TryGetValue(columnName, out value) ? value : string.Empty;
        }

        #endregion
    }
}
