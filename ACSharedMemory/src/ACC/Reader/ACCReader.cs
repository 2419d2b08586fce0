/*
 * Wraps three SharedMemoryReader instances, one per named mapping, under a single lifecycle. Start
 * and Stop forward to each reader in the same order, and IsRunning requires all three. GetData
 * bundles one Data() call of each into a new ACCRawData.
 */
using System;
using ACSharedMemory.ACC.MMFModels;
using GameReaderCommon;

namespace ACSharedMemory.ACC.Reader
{
    /// <summary>
    /// Reads the game's physics, graphics and static pages; running once all three are open.
    /// </summary>
    public class ACCReader : IDisposable
    {
        readonly SharedMemoryReader<Physics> physics = new SharedMemoryReader<Physics>(@"Local\acpmf_physics");
        readonly SharedMemoryReader<Graphics> graphics = new SharedMemoryReader<Graphics>(@"Local\acpmf_graphics");
        readonly SharedMemoryReader<StaticInfo> staticInfo = new SharedMemoryReader<StaticInfo>(@"Local\acpmf_static");

        /// <summary>
        /// This is false while any one of the three readers is not running, even if the other two
        /// are.
        /// </summary>
        public bool IsRunning => physics.IsRunning && graphics.IsRunning && staticInfo.IsRunning;

        public void Start()
        {
            physics.Start();
            graphics.Start();
            staticInfo.Start();
        }

        public void Stop()
        {
            physics.Stop();
            graphics.Stop();
            staticInfo.Stop();
        }

        public ACCRawData GetData() => new ACCRawData { Physics = physics.Data(), Graphics = graphics.Data(), StaticInfo = staticInfo.Data() };

        public void Dispose() => Stop();
    }
}
