namespace GameReaderCommon
{
    /// <summary>
    /// Live is the default; Record and Replay work with ReplayPath. Playback is another name for
    /// Replay.
    /// </summary>
    public enum ReplayModes
    {
        Live,
        Record,
        Replay,
        Playback = Replay
    }
}
