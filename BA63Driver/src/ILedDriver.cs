/*
 * LED device contract: connection state, colour frame with brightness, reset, clear, dispose.
 */
using System;

namespace BA63Driver
{
    public interface ILedDriver : IDisposable
    {
        bool IsConnected { get; }

        void SendLeds(System.Drawing.Color[] rGBLedsState, int brightness);

        void Reset();

        void Clear();
    }
}
