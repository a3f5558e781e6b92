using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;

namespace SLIceHockeyRefereeNS
{
    /// <summary>
    /// A row of the Teams table: its ID and Name.
    /// </summary>
    public class TableRowDesc
    {
        public int ID;
        public string Name = string.Empty;
    }

    /// <summary>
    /// Keeps the scores per period in the game database (the .TitleDB that 022_BriviTor edits and
    /// names in the registry): one GameEvent row of Type 1 per team, Player1 the team's ID and
    /// Player2 the period scores joined by '_' ("1_0_2"), which the title plug-ins sum up. The first
    /// two Teams rows by ID are team 1 and team 2. Without a database the scores are kept only in
    /// memory; a database error never stops the clock.
    /// </summary>
    public class DatabaseMgr
    {
        private const int GoalEventType = 1;

        private readonly string _dataBaseFileName;
        private readonly TableRowDesc _team1TableRowDesc = new TableRowDesc { ID = 0 };
        private readonly TableRowDesc _team2TableRowDesc = new TableRowDesc { ID = 1 };

        /// <summary>
        /// Uses the database named in HKLM\Software\PrivaDor-Nsk\HockeyDataBase\DataBaseFileName.
        /// </summary>
        public DatabaseMgr()
            : this(ReadDataBaseFileName())
        {
        }

        public DatabaseMgr(string dataBaseFileName)
        {
            _dataBaseFileName = dataBaseFileName;
            Execute(connection =>
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT ID, Name FROM Teams WHERE ID IS NOT NULL ORDER BY ID LIMIT 2", connection))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    foreach (TableRowDesc team in new[] { _team1TableRowDesc, _team2TableRowDesc })
                    {
                        if (!reader.Read())
                        {
                            break;
                        }
                        team.ID = Convert.ToInt32(reader["ID"]);
                        team.Name = reader["Name"] as string ?? string.Empty;
                    }
                }
            });
        }

        public TableRowDesc Team1TableRowDesc
        {
            get { return _team1TableRowDesc; }
        }

        public TableRowDesc Team2TableRowDesc
        {
            get { return _team2TableRowDesc; }
        }

        /// <summary>
        /// Writes the score rows anew (creating GameEvent when the database has none).
        /// </summary>
        public void CreateScores(FenverexInfoInternal info)
        {
            string team1Scores, team2Scores;
            lock (info)
            {
                team1Scores = string.Join("_", info.Team1PeriodsScore);
                team2Scores = string.Join("_", info.Team2PeriodsScore);
            }
            Execute(connection =>
            {
                Run(connection, "CREATE TABLE IF NOT EXISTS GameEvent (ID INTEGER, Type INTEGER, Player1 INTEGER, Player2 VARCHAR(100))");
                Run(connection, "DELETE FROM GameEvent WHERE Type = @type AND (Player1 = @team1 OR Player1 = @team2)");
                const string insert = "INSERT INTO GameEvent (ID, Type, Player1, Player2) VALUES ((SELECT IFNULL(MAX(ID), 0) + 1 FROM GameEvent), @type, @team, @scores)";
                Run(connection, insert, "@team", _team1TableRowDesc.ID, "@scores", team1Scores);
                Run(connection, insert, "@team", _team2TableRowDesc.ID, "@scores", team2Scores);
            });
        }

        /// <summary>
        /// Reads the score rows back: the scores per period, and the period of the saved game (the
        /// number of periods scored, at least 1; both teams get as many). Without score rows nothing
        /// changes.
        /// </summary>
        public void LoadScores(FenverexInfoInternal info)
        {
            Execute(connection =>
            {
                string team1Scores = ReadScores(connection, _team1TableRowDesc.ID);
                string team2Scores = ReadScores(connection, _team2TableRowDesc.ID);
                if (team1Scores == null && team2Scores == null)
                {
                    return;
                }
                lock (info)
                {
                    Parse(team1Scores, info.Team1PeriodsScore);
                    Parse(team2Scores, info.Team2PeriodsScore);
                    info.Period = Math.Max(1, Math.Max(info.Team1PeriodsScore.Count, info.Team2PeriodsScore.Count));
                    while (info.Team1PeriodsScore.Count < info.Period)
                    {
                        info.Team1PeriodsScore.Add(0);
                    }
                    while (info.Team2PeriodsScore.Count < info.Period)
                    {
                        info.Team2PeriodsScore.Add(0);
                    }
                }
            });
        }

        /// <summary>
        /// Writes the current scores into the existing score rows.
        /// </summary>
        public void UpdateScores(FenverexInfoInternal info)
        {
            string team1Scores, team2Scores;
            lock (info)
            {
                team1Scores = string.Join("_", info.Team1PeriodsScore);
                team2Scores = string.Join("_", info.Team2PeriodsScore);
            }
            Execute(connection =>
            {
                const string update = "UPDATE GameEvent SET Player2 = @scores WHERE Type = @type AND Player1 = @team";
                Run(connection, update, "@team", _team1TableRowDesc.ID, "@scores", team1Scores);
                Run(connection, update, "@team", _team2TableRowDesc.ID, "@scores", team2Scores);
            });
        }

        private static string ReadDataBaseFileName()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\PrivaDor-Nsk\\HockeyDataBase"))
            {
                return key == null ? null : key.GetValue("DataBaseFileName") as string;
            }
        }

        private static void Parse(string scores, List<int> periodsScore)
        {
            periodsScore.Clear();
            foreach (string score in (scores ?? string.Empty).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                periodsScore.Add(int.TryParse(score, out value) ? value : 0);
            }
        }

        private static string ReadScores(SQLiteConnection connection, int teamId)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT Player2 FROM GameEvent WHERE Type = @type AND Player1 = @team ORDER BY ID DESC LIMIT 1", connection))
            {
                cmd.Parameters.AddWithValue("@type", GoalEventType);
                cmd.Parameters.AddWithValue("@team", teamId);
                object scores = cmd.ExecuteScalar();
                return scores == null || scores == DBNull.Value ? null : scores.ToString();
            }
        }

        private void Run(SQLiteConnection connection, string sql, params object[] parameters)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
            {
                cmd.Parameters.AddWithValue("@type", GoalEventType);
                cmd.Parameters.AddWithValue("@team1", _team1TableRowDesc.ID);
                cmd.Parameters.AddWithValue("@team2", _team2TableRowDesc.ID);
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private void Execute(Action<SQLiteConnection> action)
        {
            if (string.IsNullOrEmpty(_dataBaseFileName) || !File.Exists(_dataBaseFileName))
            {
                return;
            }
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _dataBaseFileName))
                {
                    connection.Open();
                    action(connection);
                }
            }
            catch (SQLiteException)
            {
                // The clock goes on without the database.
            }
        }
    }
}
