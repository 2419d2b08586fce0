namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    /// <summary>
    /// URL Path:     /Player
    ///             Gets the runtime data of the player (always current vehicle shown).
    ///             
    ///Checked Variables:
    ///  - availability for online gaming scenario
    ///
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Property names mirror the JSON keys of /Player, fetched every poll.
        /// </summary>
        public string Mode { get; set; }
        public string CurrentVehicle { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
    }
}
