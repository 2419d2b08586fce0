using System.Linq;

namespace GameReaderCommon.Replays
{
    /// <summary>
    /// Aims at reading a replay from a game. Should be the same implementation as used in the game 
    /// to be able to accomodate checksums etc.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IReplayReader<T>
    {
        /// <summary>
        /// By default Read deserializes into Data; passing false skips that step.
        /// </summary>
        bool Read(bool deserialize = true);
        T Data { get; }
        void Close();
        void Reset();
        ReplayStatus GetStatus();
    }
}
