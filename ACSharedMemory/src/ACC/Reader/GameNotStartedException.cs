/*
 * An exception carrying a fixed message for a shared-memory reader that is used before it has
 * connected.
 */
using System;

namespace ACSharedMemory.ACC.Reader
{
    class GameNotStartedException : Exception
    {
        public GameNotStartedException() : base("Shared Memory not connected, is Assetto Corsa running and have you run assettoCorsa.Start()?")
        {
        }
    }
}
