namespace SLIceHockeyRefereeNS
{
    /// <summary>
    /// Where TimeMgr takes its data from: the scoreboard's clock, and optionally its penalties and
    /// goals, or (UseBoard false) its own local clock.
    /// </summary>
    public class Settings
    {
        public bool UseBoard;
        public bool UseBoardPenalties;
        public bool UseBoardsGoals;
    }
}
