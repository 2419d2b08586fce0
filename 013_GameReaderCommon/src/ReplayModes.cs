namespace GameReaderCommon
{
    /// <summary>
    /// Live is the default; Record and Replay work with ReplayPath.
    /// </summary>
    public enum ReplayModes
    {
        Live,
        Record,
        Replay
    }
}
