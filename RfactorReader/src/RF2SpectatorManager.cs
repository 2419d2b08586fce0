/*
 * Specializes the RF2Manager base for spectating: it always reports being in a race and
 * spectating, never paused, and supplies only default-constructed feedback capabilities and data.
 */
using GameReaderCommon;
using WoteverCommon;
using GameReaderCommon.Feedback;

namespace RfactorReader
{
    public class RF2SpectatorManager : RF2Manager
    {
        public RF2SpectatorManager() : base("RFactor2")
        {

        }
        public override bool IsGameInRace()
        {
            return true;
        }

        public override bool IsSpectating()
        {
            return true;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// A freshly constructed FeedbackCapabilities object is returned on every call, with no
        /// state read from the game.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities();
        }

        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData();
        }
    }

}
