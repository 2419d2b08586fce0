/*
 * Holds one SharedMemoryReader per named mapping, and the opponents reader exists only when the
 * constructor asks for it. Start, Stop and GetData go through the readers in turn, passing over
 * opponents when it is null. IsRunning leaves opponents out.
 */
using System;
using ACSharedMemory.MMFModels;
using GameReaderCommon;

namespace ACSharedMemory.Reader
{
    /// <summary>
    /// Reads the game's physics, graphics and static pages and, when asked, the opponents page.
    /// Running once the three game pages are open; the opponents page is optional.
    /// </summary>
    public class ACReader : IDisposable
    {
        readonly SharedMemoryReader<Physics> physics = new SharedMemoryReader<Physics>(@"Local\acpmf_physics");
        readonly SharedMemoryReader<Graphics> graphics = new SharedMemoryReader<Graphics>(@"Local\acpmf_graphics");
        readonly SharedMemoryReader<StaticInfo> staticInfo = new SharedMemoryReader<StaticInfo>(@"Local\acpmf_static");
        /// <summary>
        /// This is null unless readOpponents was true, and every use checks for null first.
        /// </summary>
        readonly SharedMemoryReader<acsVehicles> opponents;

        public ACReader(bool readOpponents)
        {
            if (readOpponents)
                opponents = new SharedMemoryReader<acsVehicles>(@"Local\acsVehicleInfo");
        }

        public bool IsRunning => physics.IsRunning && graphics.IsRunning && staticInfo.IsRunning;

        public void Start()
        {
            physics.Start();
            graphics.Start();
            staticInfo.Start();
            opponents?.Start();
        }

        public void Stop()
        {
            physics.Stop();
            graphics.Stop();
            staticInfo.Stop();
            opponents?.Stop();
        }

        /// <summary>
        /// When opponents is absent or not running, Opponents is default(acsVehicles), with
        /// numVehicles 0 and a null vehicle array, so callers must check before indexing.
        /// </summary>
        public ACRawData GetData() => new ACRawData
        {
            Physics = physics.Data(),
            Graphics = graphics.Data(),
            StaticInfo = staticInfo.Data(),
            Opponents = opponents != null && opponents.IsRunning ? opponents.Data() : default(acsVehicles)
        };

        public void Dispose() => Stop();
    }
}
