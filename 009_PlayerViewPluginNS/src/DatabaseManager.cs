/*
 * Loads team and player lists from a remote database service reached over WCF net.tcp and fills
 * the observable collections that the plugin displays. CreateDatabaseMgr must run first: it builds
 * a channel factory and proxy from DataBaseAddress. Until then the load methods clear their
 * collections and add nothing. LoadDataBase calls LoadTeamInfo before LoadPlayersInfo, because
 * each player query uses the Id of a team already loaded. Each query returns an XML string that is
 * read into a DataSet, checked for the expected columns, and copied row by row into TeamInfo or
 * PlayerInfo objects.
 */
using System;
using System.Linq;
using FensaZo;
using System.IO;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;


namespace PlayerViewPluginNS
{
    public class DatabaseManager
    {
        #region private members

        /// <summary>
        /// Owns the channel. It is replaced by CreateDatabaseMgr and set to null by
        /// FreeDatabaseMgr.
        /// </summary>
        private ChannelFactory<IDataBaseManager> m_channelFactory;
        /// <summary>
        /// Proxy used for every query. A null value means no connection, and the load methods then
        /// return with empty collections.
        /// </summary>
        private IDataBaseManager m_dataBaseMgr;
        /// <summary>
        /// Read only inside CreateDatabaseMgr, so a new DataBaseAddress takes effect only after the
        /// next CreateDatabaseMgr call.
        /// </summary>
        private string m_dataBaseAddress = @"net.tcp://localhost:4765/SLSportDataBase/";
        #endregion

        #region public members
        
        /// <summary>
        /// Column and table names shared by the format checks, the SELECT texts and the row
        /// readers.
        /// </summary>
        private static string IdColumnName = "ID";
        private static string NameColumnName = "Name";
        private static string LogoColumnName = "Logo";
        private static string CityColumnName = "City";
        private static string TeamsTableName = "Teams";

        private static string NumberColumnName = "Number";
        private static string PosColumnName = "Pos";
        private static string Pos5ColumnName = "Pos5";
        private static string SubroleColumnName = "ShortRole";
        private static string PlayersTableName = "Players";

        private static string RoleColumnName = "Role";
        private static string PhotoColumnName = "Photo";
        public string DataBaseAddress
        {
            get { return m_dataBaseAddress; }
            set { m_dataBaseAddress = value; }
        }
        #endregion


        /// <summary>
        /// Rejects a teams table with fewer than two rows, or one lacking the ID or Name column. A
        /// table with one team therefore makes LoadTeamInfo throw.
        /// </summary>
        public static bool CheckTeamTableFormat(DataTable teamTable)
        {
            if (teamTable.Rows.Count < 2)
                return false;
            if (!teamTable.Columns.Contains(IdColumnName) || !teamTable.Columns.Contains(NameColumnName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the team check, this one ignores the row count. An empty result for a team with
        /// no players passes and adds nothing.
        /// </summary>
        public static bool CheckPlayerTableFormat(DataTable teamTable)
        {
            if (!teamTable.Columns.Contains(IdColumnName) || !teamTable.Columns.Contains(NameColumnName))
            {
                return false;
            }
            return true;
        }

        public void CreateDatabaseMgr()
        {
            // Releases any earlier factory first, so calling this repeatedly reconnects instead of
            // leaking the previous factory.
            FreeDatabaseMgr();
          
            // A malformed address throws here, after FreeDatabaseMgr, which leaves both fields
            // null.
            Uri address = new Uri(m_dataBaseAddress);

            // create chanel to send data
            NetTcpBinding tcpBinding = new NetTcpBinding();

            EndpointAddress endpointAddress = new EndpointAddress(address);
            // Limits are raised above the binding defaults so that large XML result sets fit in
            // one reply.
            tcpBinding.ReaderQuotas.MaxStringContentLength = 1000000;

            tcpBinding.MaxReceivedMessageSize = 1000000;
            // With the default buffered transfer mode, WCF requires MaxBufferSize to match
            // MaxReceivedMessageSize.
            tcpBinding.MaxBufferSize = 1000000;

            m_channelFactory = new ChannelFactory<IDataBaseManager>(tcpBinding, endpointAddress);
            m_channelFactory.Open();

            m_dataBaseMgr = m_channelFactory.CreateChannel();
        }

        /// <summary>
        /// Can be called any number of times. Close is tried only in states where it is allowed,
        /// its exceptions are swallowed, and the finally block always nulls both fields.
        /// </summary>
        public void FreeDatabaseMgr()
        {
            try
            {
                try
                {
                    if (m_channelFactory != null)
                        if (m_channelFactory.State != CommunicationState.Faulted && m_channelFactory.State != CommunicationState.Closed
                            && m_channelFactory.State != CommunicationState.Closing)
                        {
                            m_channelFactory.Close();
                        }
                }
                catch
                { }
            }
            finally
            {
                m_dataBaseMgr = null;
                m_channelFactory = null;
            }
        }

        public void LoadTeamInfo(PlayerViewPlugin playerViewPlugin, ObservableCollection<TeamInfo> teams)
        {
            // Cleared before any check, so an exception below leaves the collection empty.
            teams.Clear();

            if (m_dataBaseMgr != null)
            {
                DataSet resultDataSet = new DataSet();
                // The service returns the whole Teams table as a DataSet XML string, and an empty
                // string counts as failure.
                String outString = m_dataBaseMgr.executeSelectCommand(String.Format("SELECT * FROM {0}", TeamsTableName));
                if (String.IsNullOrEmpty(outString))
                {
                    throw new InvalidDataException("PlayerVviewPlugin::LoadTeamInfo Wrong database file. Please reconfigure and restart hockey database service.");
                }
                StringReader srd = new StringReader(outString);
                resultDataSet.ReadXml(srd);
                if (resultDataSet.Tables.Count == 0)
                {
                    throw new InvalidDataException("PlayerVviewPlugin::LoadTeamInfo Wrong database file. Please reconfigure and restart hockey database service.");
                }

                if (!CheckTeamTableFormat(resultDataSet.Tables[0]))
                {
                    throw new InvalidDataException("PlayerVviewPlugin::LoadTeamInfo Wrong database file. Please reconfigure and restart hockey database service.");
                }

                // The table read from XML is renamed to the Teams table name.
                resultDataSet.Tables[0].TableName = TeamsTableName;
                if (resultDataSet.Tables.Count == 0)
                    return;
                DataTable teamTable = resultDataSet.Tables[0];
                if (teamTable.Rows.Count == 0)
                    return;

                // Each field has its own try, so one bad value leaves only that property at its
                // default. A DBNull Name fails the string cast. A missing Logo column makes
                // Columns[...] null, and the resulting exception is caught.
                foreach (DataRow currentRow in teamTable.Rows)
                {
                    TeamInfo newTeamInfo = new TeamInfo();
                    try
                    {
                        newTeamInfo.Name = (string)currentRow.ItemArray[teamTable.Columns[NameColumnName].Ordinal];
                    }
                    catch
                    { }
                    try
                    {
                        // ToString turns a numeric ID into text, for example 7 becomes "7", which
                        // LoadPlayersInfo then places into its WHERE clause.
                        newTeamInfo.Id = currentRow.ItemArray[teamTable.Columns[IdColumnName].Ordinal].ToString();
                    }
                    catch
                    { }
                    try
                    {
                        newTeamInfo.LogoPath = playerViewPlugin.GetFullPath((string)currentRow.ItemArray[teamTable.Columns[LogoColumnName].Ordinal]);
                    }
                    catch
                    { }
                    teams.Add(newTeamInfo);
                }
            }
        }

        /// <summary>
        /// Issues one query per team already in the collection. It depends on LoadTeamInfo having
        /// filled the Ids. If a later team's query throws, players from the earlier teams stay in
        /// the collection.
        /// </summary>
        public void LoadPlayersInfo(PlayerViewPlugin playerViewPlugin, ObservableCollection<TeamInfo> teams, ObservableCollection<PlayerInfo> players)
        {
            players.Clear();
            if (m_dataBaseMgr != null)
            {
                foreach (TeamInfo team in teams)
                {
                    DataSet resultDataSet = new DataSet();
                    resultDataSet = new DataSet();
                    // The Id is inserted without quotes, so team "7" yields "WHERE Players.TeamID
                    // = 7".
                    String outString = m_dataBaseMgr.executeSelectCommand(String.Format("SELECT * FROM {0} WHERE Players.TeamID = {1}", PlayersTableName, team.Id));
                    if (String.IsNullOrEmpty(outString))
                    {
                        throw new InvalidDataException("PlayerVviewPlugin::LoadPlayersInfo Wrong database file. Please reconfigure and restart hockey database service.");
                    }
                    StringReader srd = new StringReader(outString);
                    resultDataSet.ReadXml(srd);
                    if (resultDataSet.Tables.Count == 0)
                    {
                        throw new InvalidDataException("PlayerVviewPlugin::LoadPlayersInfo Wrong database file. Please reconfigure and restart hockey database service.");
                    }

                    if (!CheckPlayerTableFormat(resultDataSet.Tables[0]))
                    {
                        throw new InvalidDataException("PlayerVviewPlugin::LoadPlayersInfo Wrong database file. Please reconfigure and restart hockey database service.");
                    }

                    DataTable playerTable = resultDataSet.Tables[0];

                    // The row indexer throws when a column is absent, and that exception is
                    // caught. A DBNull value becomes an empty string through ToString.
                    foreach (DataRow currentRow in playerTable.Rows)
                    {
                        PlayerInfo playerInfo = new PlayerInfo();

                        try
                        {
                            playerInfo.Name = currentRow[NameColumnName].ToString();
                        }
                        catch
                        { }
                        try
                        {
                            playerInfo.Number = currentRow[NumberColumnName].ToString();
                        }
                        catch
                        { }
                        try
                        {
                            playerInfo.PhotoPath = playerViewPlugin.GetFullPath(currentRow[PhotoColumnName].ToString());
                        }
                        catch
                        { }
                        try
                        {
                            playerInfo.Role = currentRow[RoleColumnName].ToString();
                        }
                        catch
                        { }
                        try
                        {
                            playerInfo.Subrole = currentRow[SubroleColumnName].ToString();
                        }
                        catch { }
                        // TeamId comes from the team being queried, not from the row.
                        playerInfo.TeamId = team.Id;
                        players.Add(playerInfo);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters, because players are queried per team and need the teams collection
        /// filled first.
        /// </summary>
        public void LoadDataBase(PlayerViewPlugin playerViewPlugin, ObservableCollection<TeamInfo> teams, ObservableCollection<PlayerInfo> players)
        {
            LoadTeamInfo(playerViewPlugin, teams);
            LoadPlayersInfo(playerViewPlugin, teams, players);
        }
    }
}
