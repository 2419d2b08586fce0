/*
 * Whole telemetry snapshot in marshalled field order: header, update counter, then the game, race,
 * object, vehicle and device blocks.
 */
using System;

namespace Trackmania.MMF
{
    public unsafe struct STelemetry
    {
        public SHeader Header;
        public uint UpdateNumber;
        public SGameState Game;
        public SRaceState Race;
        public SObjectState Object;
        public SVehicleState Vehicle;
        public SDeviceState Device;
    }

}
