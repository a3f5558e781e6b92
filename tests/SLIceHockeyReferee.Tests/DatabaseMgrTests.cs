/*
 * Checks that DatabaseMgr keeps per-period scores in an SQLite game database and that TimeMgr
 * resumes a game from them. Each test builds its own throwaway database file, hands the path to
 * DatabaseMgr and deletes the file at the end. The first test writes scores with CreateScores and
 * then UpdateScores. It reads them back twice: through LoadScores on a fresh DatabaseMgr, and
 * through the raw goal query of the title plug-ins. The second test saves two periods, starts a
 * TimeMgr on that database and waits for the restored period and scores to appear.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using SLIceHockeyRefereeNS;
using Xunit;

namespace SLIceHockeyReferee.Tests
{
    public class DatabaseMgrTests
    {
        /// <summary>
        /// Builds a database with a random name in the temp folder so runs never share a file.
        /// Teams 5 (Home) and 6 (Guest) each get one player with ID 1. GameEvent starts empty and
        /// is filled only by DatabaseMgr.
        /// </summary>
        private static string CreateGameDatabase()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".TitleDB");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // Guest (ID 6) is inserted before Home (ID 5). The asserts below show Team1
                    // still resolving to the row named Home, so insert order does not decide it.
                    cmd.CommandText =
                        "CREATE TABLE Teams (ID INTEGER PRIMARY KEY, Name VARCHAR(100), ShortName VARCHAR(100));" +
                        "INSERT INTO Teams VALUES (6, 'Guest', 'G'); INSERT INTO Teams VALUES (5, 'Home', 'H');" +
                        "CREATE TABLE Players (ID INTEGER, TeamID INTEGER, Name VARCHAR(100), PRIMARY KEY (ID, TeamID));" +
                        "INSERT INTO Players VALUES (1, 5, 'A'); INSERT INTO Players VALUES (1, 6, 'B');" +
                        "CREATE TABLE GameEvent (ID INTEGER, Type INTEGER, Player1 INTEGER, Player2 VARCHAR(100), Period INTEGER);";
                    cmd.ExecuteNonQuery();
                }
            }
            return file;
        }

        [Fact]
        public void ScoresPerPeriodAreKeptInTheGameDatabase()
        {
            string file = CreateGameDatabase();
            try
            {
                DatabaseMgr databaseMgr = new DatabaseMgr(file);
                Assert.Equal("Home", databaseMgr.Team1TableRowDesc.Name);
                Assert.Equal("Guest", databaseMgr.Team2TableRowDesc.Name);

                FenverexInfoInternal info = new FenverexInfoInternal();
                info.Team1PeriodsScore.AddRange(new[] { 1, 2 });
                info.Team2PeriodsScore.Add(0);
                // Creates the score rows for two home periods [1, 2] and one guest period [0]. The
                // update then grows both lists to three entries.
                databaseMgr.CreateScores(info);
                info.Team1PeriodsScore.Add(1);
                info.Team2PeriodsScore.AddRange(new[] { 1, 0 });
                databaseMgr.UpdateScores(info);

                FenverexInfoInternal loaded = new FenverexInfoInternal();
                // A fresh DatabaseMgr holds no state from the writer, so these values can only
                // come from the file. Period 3 matches the three stored entries per team.
                new DatabaseMgr(file).LoadScores(loaded);
                Assert.Equal(3, loaded.Period);
                Assert.Equal(new[] { 1, 2, 1 }, loaded.Team1PeriodsScore);
                Assert.Equal(new[] { 0, 1, 0 }, loaded.Team2PeriodsScore);

                // The goals as the title plug-ins read them.
                Dictionary<long, string> goals = new Dictionary<long, string>();
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
                {
                    connection.Open();
                    // Each team has one GameEvent row of Type 1 whose Player1 equals the team's
                    // ID. Player2 holds the period scores joined by '_'. For example, home [1, 2,
                    // 1] reads back as "1_2_1".
                    SQLiteCommand cmd = new SQLiteCommand("SELECT e.Player2 as Goals, p.TeamID as TeamId FROM GameEvent e JOIN Players p WHERE e.Type = 1 AND e.Player1 = p.TeamID GROUP BY p.TeamID", connection);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            goals[(long)reader["TeamId"]] = (string)reader["Goals"];
                        }
                    }
                }
                Assert.Equal("1_2_1", goals[5]);
                Assert.Equal("0_1_0", goals[6]);
            }
            finally
            {
                // Releases pooled SQLite connections so none keeps the file open when it is
                // deleted.
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        [Fact]
        public void TimeMgrResumesTheSavedPeriodWithItsScores()
        {
            string file = CreateGameDatabase();
            try
            {
                DatabaseMgr databaseMgr = new DatabaseMgr(file);
                FenverexInfoInternal saved = new FenverexInfoInternal();
                saved.Team1PeriodsScore.AddRange(new[] { 1, 2 });
                saved.Team2PeriodsScore.AddRange(new[] { 0, 1 });
                databaseMgr.CreateScores(saved);

                // TimeMgr gets the DatabaseMgr that already holds the saved scores. The ice hockey
                // description gives three periods.
                TimeMgr timeMgr = new TimeMgr(new FenverexInfoMgr(), new Settings(), GameDescTests.Load(GameDescTests.IceHockey), databaseMgr);
                FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
                timeMgr.StartTimeUpdate();
                try
                {
                    // The update runs on a background loop, so the test polls, under the info
                    // lock, until the saved period 2 shows up.
                    TimeMgrTests.WaitFor(info, () => info.Period == 2);
                    lock (info)
                    {
                        Assert.Equal(new[] { 1, 2 }, info.Team1PeriodsScore);
                        Assert.Equal(new[] { 0, 1 }, info.Team2PeriodsScore);
                    }
                }
                finally
                {
                    // Stopped inside the inner finally so the update loop ends even when an assert
                    // fails.
                    timeMgr.StopTimeUpdate();
                }
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
