/*
 * One statistics shot: team, player number, made or missed, and integer court coordinates.
 */
namespace PlayerShotsPlugin
{
    internal class ShotDesc
    {
        public string TeamId { get; set; }
        public string PlayerNumber { get; set; }
        public bool IsMade { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
