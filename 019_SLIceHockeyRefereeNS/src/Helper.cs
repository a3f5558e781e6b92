using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace SLIceHockeyRefereeNS
{
    public static class Helper
    {
        public const int SecondsInMinutes = 60;

        /// <summary>
        /// Milliseconds that StopTimeUpdate waits for the update thread before aborting it.
        /// </summary>
        public const int AbortThreadTimeout = 3000;

        /// <summary>
        /// Sum of every period's score but the last (the current) one.
        /// </summary>
        public static int GetTotalScoreExcludingLastPeriod(List<int> periodsScore)
        {
            int total = 0;
            for (int i = 0; i < periodsScore.Count - 1; i++)
            {
                total += periodsScore[i];
            }
            return total;
        }

        /// <summary>
        /// Resolves "Assembly:Resource:Key", e.g. "SLIceHockeyReferee:Strings:Msg_Info_GameDesc_Header",
        /// to the string Key of the resource Assembly.Resource in the current UI culture.
        /// </summary>
        public static string ResolveString(string key)
        {
            string[] parts = key.Split(':');
            ResourceManager resourceManager = new ResourceManager(parts[0] + "." + parts[1], Assembly.Load(parts[0]));
            return resourceManager.GetString(parts[2]);
        }
    }
}
