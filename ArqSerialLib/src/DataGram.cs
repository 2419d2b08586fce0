/*
 * Holds one outgoing datagram and serializes it as two 0x01 header bytes, the packet id, the
 * length, the payload and the CRC.
 */
using System.Collections.Generic;

namespace ArqSerialLib
{
    internal class DataGram
    {
        public byte PacketId;

        public byte Length;

        public byte[] Data;

        public byte CRC;

        /// <summary>
        /// Le byte de header/terminator est 0x1.
        /// </summary>
        public byte Header = 0x01;
        public byte Terminator = 0x01;

        /// <summary>
        /// Indique que le datagram doit être preceder de 2 sans etre utilisé comme header/terminator.
        /// </summary>
        private bool escape = false;

        /// <summary>
        /// Lazy, so it is walked again on each send. When escape is set, an id or length of 1 or 2
        /// is emitted twice, and a payload or CRC byte of 1 or 2 is preceded by 0x02.
        /// </summary>
        public IEnumerable<byte> GetData()
        {
            yield return this.Header;
            yield return this.Header;

            if (this.escape)
            {
                if (this.PacketId == 0x1 || this.PacketId == 0x2)
                {
                    yield return this.PacketId;
                }
            }
            yield return this.PacketId;

            if (this.escape)
            {
                if (this.Length == 0x1 || this.Length == 0x2)
                {
                    yield return this.Length;
                }
            }
            yield return this.Length;

            foreach (var datum in this.Data)
			{
				if (this.escape)
				{
					if (datum == 0x1 || datum == 0x2)
					{
						yield return 0x2;
					}
				}
				yield return datum;
			}

            if (this.escape)
            {
                if (this.CRC == 0x1 || this.CRC == 0x02)
                {
                    yield return 0x02;
                }
            }
            yield return this.CRC;
        }
    }
}
