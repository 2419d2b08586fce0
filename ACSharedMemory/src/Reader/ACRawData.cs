using ACSharedMemory.MMFModels;
using ACSharedMemory.Models.Car;
using ACSharedMemory.Models.Track;

namespace ACSharedMemory.Reader
{
    /// <summary>
    /// One sample of the game: the three shared pages, the opponents page, and what the manager
    /// adds (car and track from the game's content folders, TC/ABS presets).
    /// </summary>
    public class ACRawData
    {
        public Physics Physics;
        public Graphics Graphics;
        public StaticInfo StaticInfo;
        public acsVehicles Opponents;
        public CarDesc Car;
        public TrackDesc Track;
        public Extensions Extensions;
    }
}
