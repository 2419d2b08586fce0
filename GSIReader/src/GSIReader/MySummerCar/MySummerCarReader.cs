using System;
using System.Formats.Nrbf;
using System.Reflection;
using System.IO;

using GSIReader.UDP;

namespace GSIReader.MySummerCar
{
    public class MySummerCarReader : UDPTelemetryReaderBase<GSIReader.MySummerCar.DataPacket>
    {

        public MySummerCarReader() : base(18888) { }


        public override DataPacket Convert(byte[] data)
        {
            return deserialize(data) as DataPacket;
        }

        private static object deserialize(byte[] data)
        {
            object ret = null;
            using (MemoryStream ms = new MemoryStream(data))
            {
                // The mod sends a DataPacket written by the binary formatter. NrbfDecoder reads its
                // class record without creating any type named in the datagram, whatever its
                // assembly, and the members fill a DataPacket by name.
                var record = NrbfDecoder.DecodeClassRecord(ms);
                var packet = new DataPacket();
                foreach (var field in typeof(DataPacket).GetFields())
                {
                    if (record.HasMember(field.Name))
                        field.SetValue(packet, record.GetRawValue(field.Name));
                }
                ret = packet;
            }
            return ret;
        }
    }

}
