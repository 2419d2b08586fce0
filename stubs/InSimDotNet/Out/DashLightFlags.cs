// Stand-in for the InSimDotNet library (not served): the game's OutGauge dash light bits used here.
using System;

namespace InSimDotNet.Out
{
    [Flags]
    public enum DashLightFlags
    {
        DL_PITSPEED = 1 << 3,
        DL_TC = 1 << 4,
        DL_SIGNAL_L = 1 << 5,
        DL_SIGNAL_R = 1 << 6,
        DL_SIGNAL_ANY = 1 << 7,
        DL_ABS = 1 << 10
    }
}
