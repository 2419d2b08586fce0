using System;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using GSIReader.UDP;

namespace GSIReader.MySummerCar
{
    public class MySummerCarReader : UDPTelemetryReaderBase<GSIReader.MySummerCar.DataPacket>
    {

        /// <summary>
        /// 18888 is the port the game is expected to send its packets to.
        /// </summary>
        public MySummerCarReader() : base(18888) { }


        /// <summary>
        /// Gives null when the deserialized object is not a DataPacket.
        /// </summary>
        public override DataPacket Convert(byte[] data)
        {
            return deserialize(data) as DataPacket;
        }

        private static object deserialize(byte[] data)
        {
            object ret = null;
            using (MemoryStream ms = new MemoryStream(data))
            {
                var objFormatter = new BinaryFormatter();
                // Every type name in the packet is bound to DataPacket, whatever assembly or type
                // the sender wrote.
                objFormatter.Binder = new PreMergeToMergedDeserializationBinder();
                ret = objFormatter.Deserialize(ms) as DataPacket;
            }
            return ret;
        }

        private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                return typeof(DataPacket);
            }
        }
    }

}
