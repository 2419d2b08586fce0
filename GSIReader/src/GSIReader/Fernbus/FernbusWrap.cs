/*
 * Holds one poll's four sections plus the time it was taken; Clone shares the sections rather than
 * copying them.
 */
using GSIReader.Fernbus.Models.CurrentVehicle;
using System;

namespace GSIReader.Fernbus
{
    public class FernbusWrap
    {
        public Vehicle Vehicle;
        public World World;
        public Player Player;
        public Mission Mission;

        public DateTime FrameTime { get; internal set; }

        public FernbusWrap Clone()
        {
            return MemberwiseClone() as FernbusWrap;
        }
    }
}
