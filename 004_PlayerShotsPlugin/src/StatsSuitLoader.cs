using System;
using System.Collections.Generic;
using System.IO;

namespace PlayerShotsPlugin
{
    /// <summary>
    /// Reads a statistics file: a text file with one shot a line, "TeamId;PlayerNumber;IsMade;X;Y"
    /// (TeamId is the template's team number, 1 or 2; IsMade is 1/0 or true/false; X and Y are in
    /// court units). Blank lines and lines starting with '#' are skipped.
    /// </summary>
    internal class StatsSuitLoader
    {
        private readonly List<ShotDesc> _shots = new List<ShotDesc>();

        /// <summary>No file name means no shots; a record that does not parse throws a FormatException naming its line.</summary>
        public void LoadStatistic(string fileName)
        {
            _shots.Clear();
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split(';');
                int x, y;
                bool isMade;
                if (fields.Length != 5 || !ParseMade(fields[2].Trim(), out isMade)
                    || !int.TryParse(fields[3], out x) || !int.TryParse(fields[4], out y))
                {
                    throw new FormatException(string.Format("{0}, line {1}: expected TeamId;PlayerNumber;IsMade;X;Y", fileName, i + 1));
                }
                _shots.Add(new ShotDesc { TeamId = fields[0].Trim(), PlayerNumber = fields[1].Trim(), IsMade = isMade, X = x, Y = y });
            }
        }

        private static bool ParseMade(string value, out bool isMade)
        {
            isMade = value == "1";
            return isMade || value == "0" || bool.TryParse(value, out isMade);
        }

        /// <summary>The shots of one player of the team, or of the whole team when playerNumber is null.</summary>
        public List<ShotDesc> GetPlayerShots(string teamStatId, string playerNumber)
        {
            return _shots.FindAll(s => s.TeamId == teamStatId && (playerNumber == null || s.PlayerNumber == playerNumber));
        }
    }
}
