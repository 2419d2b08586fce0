/*
 * Reads this game through the rFactor manager instead of the SimBin mapping, and adds suspension
 * velocity to the inherited feedback. Each wheel's velocity is the change in ride height between
 * the previous and current samples, divided by the seconds between their packet times.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using RfactorReader;
using SimBin;

namespace SimBin
{
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\RFactor1\install.pak")]
    public class SIMBINGTR2Manager : RFManager
    {
        public SIMBINGTR2Manager()
            : base()
        {
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var feedback = base.GD_FeedbackData();

            // Car is moving
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null)
            {
                
                for (int i = 0; i < 4; i++)
                {
                    // Example: ride height going from 0.100 to 0.098 over 0.02 s gives -0.1 per
                    // second.
                    feedback.SuspensionVelocity[i] = (NewData.Raw.Data.wheel[i].rideHeight - OldData.Raw.Data.wheel[i].rideHeight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
            }

            return feedback;
        }
    }
}
