namespace ACSharedMemory
{
    /// <summary>
    /// ACC reader for spectating: session, track and cars come from the broadcast feed, and no
    /// car is the player.
    /// </summary>
    public class ACCSpectatorManager : ACCManager
    {
        public override bool SpectatorMode { get { return true; } }
    }
}
