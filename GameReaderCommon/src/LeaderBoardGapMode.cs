namespace GameReaderCommon
{
    /// <summary>
    /// Describes how we compute the leaderboard gaps in the strategy page
    /// </summary>
    public enum LeaderBoardGapMode
    {
        /// <summary>
        /// Game uses the gaps the game reports; SimHub computes them itself.
        /// </summary>
        Game,
        SimHub
    }
}
