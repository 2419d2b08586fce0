// Stand-in for the InSimDotNet library (not served): the game's OutGauge info bits (no bit is read here).
using System;

namespace InSimDotNet.Out
{
    [Flags]
    public enum OutGaugeFlags
    {
    }
}
