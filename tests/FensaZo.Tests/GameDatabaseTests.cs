/*
 * Integration tests for TablesManager against a real service host. The fixture writes an SQLite
 * database with game info, two teams, five players and goal events, points the registry value the
 * service reads at that file, and opens Program's host on a free loopback port. Each test connects
 * a TablesManager to that address, loads the parts it needs and frees the manager in finally.
 * xUnit shares one fixture across the whole class, so a test that repoints the registry value sets
 * it back before leaving. The last test checks that a missing database file gives empty results
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Microsoft.Win32;
using TablesManagerNS;
using Xunit;

namespace FensaZo.Tests
{
    // A .TitleDB laid out as 022_BriviTor's SaveDB writes it, served by the start program's host
    // on a free loopback port, with the registry value that the service reads pointed at it.
    public sealed class GameDatabaseFixture : IDisposable
    {
        /// <summary>
        /// Registry key under HKEY_LOCAL_MACHINE, with the value name below, that holds the
        /// database file path for the service.
        /// </summary>
        private const string KeyPath = @"Software\PrivaDor-Nsk\HockeyDataBase";
        private const string ValueName = "DataBaseFileName";
        /// <summary>
        /// The value found before the run, or null when there was none; Dispose restores it or
        /// deletes the value.
        /// </summary>
        private readonly object _previousFileName;
        /// <summary>
        /// Unique folder per fixture; Dispose deletes it together with the database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "FensaZo.Tests." + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost _host;

        public string DataBaseFile { get; }
        public string Address { get; }

        public GameDatabaseFixture()
        {
            Directory.CreateDirectory(_folder);
            DataBaseFile = Path.Combine(_folder, "20260101.TitleDB");
            CreateDataBase(DataBaseFile);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                _previousFileName = key.GetValue(ValueName);
            }
            SetDataBaseFileName(DataBaseFile);

            // Port 0 lets the OS pick a free port; the listener is stopped right after the port is
            // read so that the host can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // net.tcp address on localhost with that port; tests pass it to
            // TablesManager.DataBaseAddress.
            Address = string.Format("net.tcp://localhost:{0}/SLSportDataBase/", port);
            _host = Program.OpenHost(Address);
        }

        /// <summary>
        /// Public so that a test can repoint the service at another file and then set it back.
        /// </summary>
        public static void SetDataBaseFileName(string fileName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, fileName);
            }
        }

        private static void CreateDataBase(string fileName)
        {
            // SQLite creates the file on Open when it does not exist.
            using (var connection = new SQLiteConnection("Data Source=" + fileName))
            {
                connection.Open();
                // Teams get IDs 0 and 1, and each player's TeamID links to one of them.
                Execute(connection, "CREATE TABLE GameEvent (ID INTEGER, Period INTEGER, Type INTEGER, Player1 INTEGER, Player2 VARCHAR(100))");
                Execute(connection, "CREATE TABLE GameInfo (ID INTEGER PRIMARY KEY,Key VARCHAR(100),Value VARCHAR(100))");
                Execute(connection, "CREATE TABLE Teams (ID INTEGER PRIMARY KEY, Name VARCHAR(100), ShortName VARCHAR(100), City VARCHAR(100), Logo VARCHAR(100), BigLogo VARCHAR(100))");
                Execute(connection, "CREATE TABLE Players (ID INTEGER, TeamID INTEGER, Name VARCHAR(100), ShortName VARCHAR(100), Number INTETGER, Pos INTETGER, Pos5 INTETGER, Role VARCHAR(100), ShortRole VARCHAR(100), Photo VARCHAR(100), PRIMARY KEY (ID, TeamID))");
                Execute(connection, "CREATE INDEX pl_team ON Players(TeamID);");
                Execute(connection, "INSERT INTO GameInfo VALUES (@p0, @p1, @p2)", 0, "Tournament", "Winter Cup");
                Execute(connection, "INSERT INTO GameInfo VALUES (@p0, @p1, @p2)", 1, "Arena", "Ice Palace");
                // Team 0 has a BigLogo; team 1's is empty.
                Execute(connection, "INSERT INTO Teams VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 0, "Northern Lights", "NOR", "Tromso", @"img\nor.png", @"img\nor_big.png");
                Execute(connection, "INSERT INTO Teams VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, "Southern Cross", "SOU", "Hobart", @"img\sou.png", "");
                // Each row is (ID, TeamID, Name, ShortName, Number, Pos, Pos5, Role, ShortRole,
                // Photo); number 7 appears in both teams, so lookups by number show which team is
                // searched.
                object[][] players =
                {
                    new object[] { 0, 0, "Ivan Petrov", "Petrov", 7, 1, 2, "Forward", "F", @"img\7.png" },
                    new object[] { 1, 0, "Oleg Sidorov", "Sidorov", 30, 4, 1, "Goalkeeper", "G", @"img\30.png" },
                    new object[] { 2, 1, "John Smith", "Smith", 7, 2, 3, "Defender", "D", @"img\s7.png" },
                    new object[] { 3, 1, "Mark Brown", "Brown", 11, 1, 1, "Forward", "F", @"img\s11.png" },
                    new object[] { 4, 1, "Paul White", "White", 19, 1, 2, "Forward", "F", @"img\s19.png" },
                };
                foreach (object[] player in players)
                {
                    // An object[] passed to the params parameter becomes the values array itself,
                    // so its ten items bind to @p0 through @p9.
                    Execute(connection, "INSERT INTO Players VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", player);
                }
                // Goals by period of each team: Player1 holds the team, Player2 the periods' goals.
                Execute(connection, "INSERT INTO GameEvent VALUES (@p0, @p1, @p2, @p3, @p4)", 1, 3, 1, 0, "1_0_2");
                Execute(connection, "INSERT INTO GameEvent VALUES (@p0, @p1, @p2, @p3, @p4)", 2, 3, 1, 1, "0_1_0");
                // This row has Type 2; the goals test expects team 1's text from the Type 1 row,
                // not from this one.
                Execute(connection, "INSERT INTO GameEvent VALUES (@p0, @p1, @p2, @p3, @p4)", 3, 2, 2, 1, "5");
            }
        }

        private static void Execute(SQLiteConnection connection, string sql, params object[] values)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Close can throw CommunicationException; Abort then tears the host down without
            // waiting.
            try { _host.Close(); } catch (CommunicationException) { _host.Abort(); }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                if (_previousFileName == null)
                    key.DeleteValue(ValueName, false);
                else
                    key.SetValue(ValueName, _previousFileName);
            }
            // Releases pooled SQLite connections, which would otherwise keep the file open and
            // block deleting the folder.
            SQLiteConnection.ClearAllPools();
            // A file still in use makes Delete throw IOException; the exception is ignored so that
            // Dispose finishes.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    public class GameDatabaseTests : IClassFixture<GameDatabaseFixture>
    {
        private readonly GameDatabaseFixture _db;

        public GameDatabaseTests(GameDatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Sets the address and team name before CreateDatabaseMgr is called; each test calls
        /// FreeDatabaseMgr in finally.
        /// </summary>
        private TablesManager Connect(string teamName)
        {
            var manager = new TablesManager { DataBaseAddress = _db.Address, TeamName = teamName };
            manager.CreateDatabaseMgr();
            return manager;
        }

        [Fact]
        public void LoadDataBase_GivesTeamsCurrentTeamAndItsPlayersAndGameInfo()
        {
            TablesManager manager = Connect("Southern Cross");
            try
            {
                manager.LoadDataBase();

                var teams = new List<string>();
                manager.GetTeams(teams);
                // Team names come back in ID order.
                Assert.Equal(new[] { "Northern Lights", "Southern Cross" }, teams);
                // TeamID, short name and logo come from the team named in Connect.
                Assert.Equal("1", manager.TeamID);
                Assert.Equal("SOU", manager.TeamShortName);
                Assert.Equal(@"img\sou.png", manager.TeamLogo);
                Assert.Equal("Winter Cup", manager.GameInfoDict["Tournament"]);
                Assert.Equal("Ice Palace", manager.GameInfoDict["Arena"]);

                var players = new List<TablesManager.PlayerDesc>();
                manager.GetPlayers(players);
                // ToString gives the player's full name; only team 1's three players are listed.
                Assert.Equal(new[] { "John Smith", "Mark Brown", "Paul White" }, players.ConvertAll(p => p.ToString()));

                // A run-time dialog picks another team on an open manager: the players follow it.
                manager.TeamName = "Northern Lights";
                // GetPlayers replaces the list's contents: it held three entries before and holds
                // two after.
                manager.GetPlayers(players);
                Assert.Equal(new[] { "Ivan Petrov", "Oleg Sidorov" }, players.ConvertAll(p => p.Name));
                Assert.Equal("0", manager.TeamID);
            }
            finally
            {
                manager.FreeDatabaseMgr();
            }
        }

        [Fact]
        public void PlayerLookups_SearchOnlyTheTeamLoadedById()
        {
            TablesManager manager = Connect("Northern Lights");
            try
            {
                // Loads only team "1", although the manager was connected with the other team's
                // name.
                manager.LoadPlayersInfoByTeamId("1");

                // The list starts with one blank entry and the result has only two, so
                // GetPlayersByPos clears the list first.
                var players = new List<TablesManager.PlayerDesc> { new TablesManager.PlayerDesc() };
                // Pos 1 in team 1 matches numbers 11 and 19; number 7 in that team has Pos 2.
                manager.GetPlayersByPos(1, players);
                Assert.Equal(new[] { "11", "19" }, players.ConvertAll(p => p.Number));

                TablesManager.PlayerDesc player;
                // Number 7 exists in both teams; the team 1 player is the one found.
                Assert.True(manager.GetPlayerByNumber("7", out player));
                Assert.Equal("John Smith", player.Name);
                Assert.Equal("Smith", player.ShortName);
                Assert.Equal("Defender", player.Role);
                Assert.Equal(@"img\s7.png", player.Photo);
                Assert.Equal("D", player.KeyValueDict["ShortRole"]);
                Assert.Equal("3", player.KeyValueDict["Pos5"]);

                // Number 30 belongs to team 0, which was not loaded, so the lookup fails and sets
                // player to null.
                Assert.False(manager.GetPlayerByNumber("30", out player));
                Assert.Null(player);
            }
            finally
            {
                manager.FreeDatabaseMgr();
            }
        }

        [Fact]
        public void TeamLookups_ById_AndByName()
        {
            // No team name is given; this test uses only lookups by ID or name.
            TablesManager manager = Connect(string.Empty);
            try
            {
                manager.LoadTeamInfo2();

                string name = null, shortName = null, logo = null, region = null;
                var columns = new Dictionary<string, string>();
                // Fills name, short name, logo and the city as region; columns also gets the other
                // columns, such as BigLogo.
                Assert.True(manager.GetTeamInfoById("0", ref name, ref shortName, ref logo, ref region, columns));
                Assert.Equal(new[] { "Northern Lights", "NOR", @"img\nor.png", "Tromso" }, new[] { name, shortName, logo, region });
                Assert.Equal(@"img\nor_big.png", columns["BigLogo"]);

                string unchanged = "kept";
                // For an unknown ID the method returns false and leaves the ref arguments as they
                // were.
                Assert.False(manager.GetTeamInfoById("5", ref unchanged, ref shortName, ref logo, ref region, columns));
                Assert.Equal("kept", unchanged);

                string id;
                columns = new Dictionary<string, string>();
                // By name, the ID comes back as a string, and columns includes Name itself.
                Assert.True(manager.GetTeamInfoByName("Southern Cross", out shortName, out id, out logo, out region, columns));
                Assert.Equal(new[] { "SOU", "1", @"img\sou.png", "Hobart" }, new[] { shortName, id, logo, region });
                Assert.Equal("Southern Cross", columns["Name"]);

                Assert.False(manager.GetTeamInfoByName("Nobody", out shortName, out id, out logo, out region, columns));
                // On a miss, the out id is an empty string.
                Assert.Equal(string.Empty, id);
            }
            finally
            {
                manager.FreeDatabaseMgr();
            }
        }

        [Fact]
        public void LoadPlayersInfo_GroupsPlayersAndTeamsByTeamId()
        {
            TablesManager manager = Connect(string.Empty);
            try
            {
                manager.LoadPlayersInfo();

                // The pre-seeded key "9" is gone after the call, so the dictionary is cleared
                // before it is filled.
                var players = new Dictionary<string, List<TablesManager.PlayerDesc>> { { "9", null } };
                manager.GetPlayersWithTeamIds(players);
                // Keys are team IDs, and each list keeps its players in ID order.
                Assert.Equal(new[] { "0", "1" }, players.Keys);
                Assert.Equal(new[] { "7", "30" }, players["0"].ConvertAll(p => p.Number));
                Assert.Equal(new[] { "7", "11", "19" }, players["1"].ConvertAll(p => p.Number));

                var teams = new Dictionary<string, Dictionary<string, string>>();
                // Each team ID maps to a dictionary of that team's column values.
                manager.GetTeamsInfoWithIDs(teams);
                Assert.Equal("Tromso", teams["0"]["City"]);
                Assert.Equal("Southern Cross", teams["1"]["Name"]);
            }
            finally
            {
                manager.FreeDatabaseMgr();
            }
        }

        [Fact]
        public void GetTeamsGoals_GivesEachTeamsGoalEvent()
        {
            TablesManager manager = Connect(string.Empty);
            try
            {
                string team1Goals, team2Goals;
                // No load call comes first; the goal texts are returned without one.
                manager.GetTeamsGoals(out team1Goals, out team2Goals);
                // Team 0's Type 1 row goes to team1Goals, and team 1's goes to team2Goals.
                Assert.Equal("1_0_2", team1Goals);
                Assert.Equal("0_1_0", team2Goals);
            }
            finally
            {
                manager.FreeDatabaseMgr();
            }
        }

        [Fact]
        public void MissingDatabaseFile_GivesEmptyResults()
        {
            TablesManager manager = Connect("Northern Lights");
            try
            {
                manager.LoadGameInfo();
                // Points the registry value at a path inside a folder that does not exist.
                GameDatabaseFixture.SetDataBaseFileName(Path.Combine(Path.GetDirectoryName(_db.DataBaseFile), "missing", "none.TitleDB"));
                // 004's reload without clearing keeps the keys read before.
                manager.LoadGameInfo(false);
                // Reloading with false keeps the keys already read, even though the new file is
                // missing.
                Assert.Equal("Winter Cup", manager.GameInfoDict["Tournament"]);

                // A full load against the missing file clears the data read before.
                manager.LoadDataBase();

                var teams = new List<string>();
                manager.GetTeams(teams);
                Assert.Empty(teams);
                var players = new List<TablesManager.PlayerDesc>();
                manager.GetPlayers(players);
                Assert.Empty(players);
                Assert.Empty(manager.GameInfoDict);
                Assert.Equal(string.Empty, manager.TeamID);
                string team1Goals, team2Goals;
                manager.GetTeamsGoals(out team1Goals, out team2Goals);
                // Both goal texts are empty.
                Assert.Equal(string.Empty, team1Goals + team2Goals);
            }
            finally
            {
                manager.FreeDatabaseMgr();
                // Restores the real path for the other tests that share the fixture.
                GameDatabaseFixture.SetDataBaseFileName(_db.DataBaseFile);
            }
        }
    }
}
