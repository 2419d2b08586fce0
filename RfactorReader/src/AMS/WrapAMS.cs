namespace RfactorReader.AMS
{
    /// <summary>
    /// One frame: the plugin's block and the player's car taken out of it.
    /// </summary>
    public class WrapAMS
    {
        public AMSShared Data;
        public rfVehicleInfo CurrentPlayer;
    }
}
