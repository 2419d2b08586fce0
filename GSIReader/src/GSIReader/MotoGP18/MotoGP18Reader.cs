/*
 * Decodes each MotoGP18 datagram by copying its bytes into a MotoGP18Packet. Short datagrams are
 * zero-padded to the struct size first, and the array is pinned only for the duration of the copy.
 */
using System;
using GSIReader.UDP;
using System.Runtime.InteropServices;

namespace GSIReader.MotoGP18
{
    public class MotoGP18Reader : UDPTelemetryReaderBase<MotoGP18Packet>
    {
        public MotoGP18Reader(int port) : base(port)
        {
        }

        public override MotoGP18Packet Convert(byte[] data)
        {
            int size = Marshal.SizeOf(typeof(MotoGP18Packet));
            if (data.Length < size)
            {
                byte[] padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);

            MotoGP18Packet packet = (MotoGP18Packet)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(MotoGP18Packet));
            handle.Free();
            return packet;
        }

        protected override void Dispose(bool disposing)
        {
            // Adds nothing beyond the base class's disposal.
            base.Dispose(disposing);
        }
    }
}
