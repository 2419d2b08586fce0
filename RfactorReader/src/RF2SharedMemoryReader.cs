using System;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using GameReaderCommon;

namespace RfactorReader
{
    /// <summary>
    /// Reads the buffers of the rF2 shared-memory plugin's maps. A read throws while a map is not
    /// open yet, and GameDataCorruptionException when the game was writing the telemetry or scoring
    /// buffer during the read.
    /// </summary>
    public class RF2SharedMemoryReader : IDisposable
    {
        public class RF2StructWrapper
        {
            public rF2Telemetry telemetry;
            public rF2Scoring scoring;
            public rF2Rules rules;
            public rF2Extended extended;
            public rF2ForceFeedback forceFeedback;
            public rF2Graphics graphics;
        }

        readonly SharedMemoryReader<rF2Telemetry> telemetry = new SharedMemoryReader<rF2Telemetry>("$rFactor2SMMP_Telemetry$");
        readonly SharedMemoryReader<rF2Scoring> scoring = new SharedMemoryReader<rF2Scoring>("$rFactor2SMMP_Scoring$");
        readonly SharedMemoryReader<rF2Rules> rules = new SharedMemoryReader<rF2Rules>("$rFactor2SMMP_Rules$");
        readonly SharedMemoryReader<rF2Extended> extended = new SharedMemoryReader<rF2Extended>("$rFactor2SMMP_Extended$");

        public RF2SharedMemoryReader()
        {
            telemetry.Start();
            scoring.Start();
            rules.Start();
            extended.Start();
        }

        /// <summary>
        /// The readers pass false; the same buffers serve the driver and the spectator.
        /// </summary>
        public object ReadGameData(bool forSpectator)
        {
            var data = new RF2StructWrapper { telemetry = telemetry.Data(), scoring = scoring.Data(), rules = rules.Data(), extended = extended.Data() };
            if (data.telemetry.mVersionUpdateBegin != data.telemetry.mVersionUpdateEnd || data.scoring.mVersionUpdateBegin != data.scoring.mVersionUpdateEnd)
                throw new GameDataCorruptionException();
            return data;
        }

        public void Dispose()
        {
            telemetry.Dispose();
            scoring.Dispose();
            rules.Dispose();
            extended.Dispose();
        }
    }
}
