/*
 * Decodes each Furidashi datagram by copying its bytes into a FuridashiPacket_GameData_B. Short
 * datagrams are first zero-padded to the struct size so the copy stays within the buffer.
 */
using System;
using GSIReader.UDP;
using System.Runtime.InteropServices;

namespace GSIReader.Furidashi
{
    public class FuridashiReader : UDPTelemetryReaderBase<FuridashiPacket_GameData_B>
    {
        public FuridashiReader(int port) : base(port)
        {
        }

        public override FuridashiPacket_GameData_B Convert(byte[] data)
        {
            int size = Marshal.SizeOf(typeof(FuridashiPacket_GameData_B));
            if (data.Length < size)
            {
                byte[] padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            // Pinning keeps the array's address fixed during the copy, and the handle is freed
            // once the struct is built.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            FuridashiPacket_GameData_B packet = (FuridashiPacket_GameData_B)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FuridashiPacket_GameData_B));
            handle.Free();
            return packet;
        }

        /// <summary>
        /// Adds nothing beyond the base class's disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
