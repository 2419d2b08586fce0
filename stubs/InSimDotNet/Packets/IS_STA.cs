// Stand-in for the InSimDotNet library (not served): the game's IS_STA (state) packet.
namespace InSimDotNet.Packets
{
    public class IS_STA
    {
        // The game's RaceLaps byte as sent (0 practice, 1-99 laps, higher values coded).
        public byte RaceLaps { get; set; }
        public string Track { get; set; }
    }
}
