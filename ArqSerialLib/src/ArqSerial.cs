/*
 * Buffers written bytes, cuts them into numbered datagrams with a CRC-8, and sends each one only
 * while fewer than MaxAheadDatagrams remain unacknowledged. A background thread started by Open
 * reads typed frames. It clears acknowledged datagrams from the head of SentDatagrams, resends
 * them all on a NACK, queues payload bytes for ReadByte, and raises events for custom and debug
 * frames. When no acknowledgement comes within 100 ms, the writer resends everything outstanding.
 * SentDatagrams and lockObj are the state shared between the calling thread and the reader thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ArqSerialLib
{
    public class ArqSerial
    {
		/// <summary>
		/// Sets a 500 ms write timeout and an infinite read timeout, so the reader thread's
		/// ReadByte calls block until a byte arrives.
		/// </summary>
		public ArqSerial(string portName, int baudRade, int datagramMaxLength = 10, int maxAheadDatagrams = 2)
        {
            Serial = new SerialPort(portName, baudRade);
            this.Serial.WriteTimeout = 500;
            this.Serial.ReadTimeout = SerialPort.InfiniteTimeout;
            this.Serial.DtrEnable = true; 
            DatagramMaxLength = datagramMaxLength;
            MaxAheadDatagrams = maxAheadDatagrams;
        }

        /// <summary>
        /// Overwrites the supplied port's write timeout, read timeout and DTR with the same values
        /// as the other constructor.
        /// </summary>
        public ArqSerial(SerialPort sp, int datagramMaxLength = 10, int maxAheadDatagrams = 2)
        {
            Serial = sp;
            this.Serial.WriteTimeout = 500;
            this.Serial.ReadTimeout = SerialPort.InfiniteTimeout;
            this.Serial.DtrEnable = true;
            DatagramMaxLength = datagramMaxLength;
            MaxAheadDatagrams = maxAheadDatagrams;
        }

        /// <summary>
        /// Payload bytes from text (0x06) and single-byte (0x08) frames, filled by the reader
        /// thread and drained by ReadByte.
        /// </summary>
        private ConcurrentQueue<byte> IncomingData = new ConcurrentQueue<byte>();

		public int ReadTimeout { get; set; } = 1000;

        /// <summary>
        /// Number of 100 ms resend rounds SynchronizeUpTo tolerates; the TimeoutException comes on
        /// round ReemitLimit + 1.
        /// </summary>
        public int ReemitLimit { get; set; } = 20;

        public bool ReemitStatsEnabled { get; set; } = true;

        public long Ahead => this.SentDatagrams.Count;

        public int BaudRate
        {
            get
            {
                return this.Serial.BaudRate;
            }
            set
            {
                this.Serial.BaudRate = value;
            }
        }

        public int BytestoRead => this.IncomingData.Count;

		/// <summary>
		/// Payload size per datagram and also the buffered size at which Write sends without an
		/// explicit Flush; each frame stores it in a single byte.
		/// </summary>
		public int DatagramMaxLength { get; set;}

        /// <summary>
        /// Specifies whether the Data Terminal Ready (DTR) signal is enabled during serial communication.
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return this.Serial.DtrEnable;
            }
            set
            {
                this.Serial.DtrEnable = value;
            }
        }

        public long FailedDatagramsCount { get; private set; }

        public bool IsOpen => this.Serial.IsOpen;

        
        // How many max messages before waiting for ACK
        public int MaxAheadDatagrams { get; set; }

        public Parity Parity
        {
            get
            {
                return this.Serial.Parity;
            }
            set
            {
                this.Serial.Parity = value;
            }
        }

        /// <summary>
        /// Gets the port for communications, including but not limited to all available COM ports.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the communications port. The default is COM1.
        /// </returns>
        public string PortName => Serial.PortName;

        /// <summary>
        /// Incremented for every type byte read, including ACKs and unrecognised types.
        /// </summary>
        public long ReceivedDatagramsCount { get; private set; }

        public long ReemitedDatagramsCount { get; private set; }

        /// <summary>
        /// Adds the number outstanding at each timeout-driven resend; those same resends are also
        /// counted per datagram in ReemitedDatagramsCount.
        /// </summary>
        public long ReemitedDatagramsDueToWait { get; private set; }

        public bool RtsEnable
        {
            get
            {
                return this.Serial.RtsEnable;
            }
            set
            {
                this.Serial.RtsEnable = value;
            }
        }

        public long SentDatagramsCount { get; private set; }

        /// <summary>
        /// Unacknowledged datagrams in send order; the writer enqueues, and the reader dequeues
        /// only the head on a matching ACK.
        /// </summary>
        private ConcurrentQueue<DataGram> SentDatagrams = new ConcurrentQueue<DataGram>();

        public SerialPort Serial { get; }

        private int sleepDelay = 2;
        public int WriteTimeout
        {
            get
            {
                return this.Serial.WriteTimeout;
            }
            set
            {
                this.Serial.WriteTimeout = value;
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so SendDatagram can lock again while ReemitAll already
        /// holds this.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// -1 means nothing has been numbered yet; GetDatagrams then uses id 255 once and continues
        /// from 128.
        /// </summary>
        private int currentPacketId = -1;

		
		/// <summary>
		/// Bytes written but not yet cut into datagrams; the reader thread never touches this list.
		/// </summary>
		private List<byte> OutcomingData = new List<byte>();

        private static Encoding encoding = Encoding.GetEncoding(1252);

		/// <summary>
		/// Removes escape bytes by scanning from the end: a 0 or 1 is kept when preceded by a 1,
		/// which is skipped, or when it is the last byte; any other 0 or 1 is dropped. Example:
		/// [5,1,1,7] gives [5,1,7], and [1,0] gives [0].
		/// </summary>
		public static byte[] DecodePacketData(List<byte> data)
		{
			List<byte> decoded = new List<byte>();
			for(int i=data.Count-1;i>=0;i--)
			{
				if(data[i] == 1 || data[i] == 0)
				{
					if(i<data.Count-1)
					{
						if(i > 0 && data[i-1] == 1)
						{
							decoded.Add(data[i]);
							i--;//On saute le byte d'escape
						}
					}
					else
						decoded.Add (data [i]); //Si fin de tableau, on remet.
				}
				else
					decoded.Add (data [i]);
			}
			decoded.Reverse ();
			return decoded.ToArray ();
		}

        public event PacketEventDelegate ACQArrived;

        public event CustomPacketReceivedDelegate CustomPacketReceived;

        public event MessageArrivedDelegate DebugMessageArrived;

        public event NACKPacketEventDelegate NACQArrived;

        public event StatusChangedDelegate StatusChanged;

        public void Close()
        {
            this.Serial.Close();
        }

        public void DiscardInBuffer()
        {
            this.Serial.DiscardInBuffer();
            this.IncomingData = new ConcurrentQueue<byte>();
        }

        /// <summary>
        /// Flushes the whole pending buffer to the port.
        /// </summary>
        public void Flush()
        {
            this.FlushOutcoming(true);
        }

        public string GetStatusDescription()
        {
            return $"Packetsize= {this.DatagramMaxLength}, Packetbuffer = {this.MaxAheadDatagrams}, SentDatagramsCount = {this.SentDatagramsCount}, FailedCount = {this.FailedDatagramsCount}, ReemitedCount = {this.ReemitedDatagramsCount}, ReemitedDuetoWait = {this.ReemitedDatagramsDueToWait}, Current ahead = {this.SentDatagrams.Count}";
        }

        /// <summary>
        /// Without this reader thread no ACK is processed, so sends stall in SynchronizeUpTo and
        /// time out. ReadIncomingData swallows its own exceptions, so the loop ends at the next
        /// IsOpen check after the port closes.
        /// </summary>
        public void Open()
        {
            if (!this.Serial.IsOpen)
            {
                this.Serial.Open();    
            }
            new Thread(() =>
            {
                try
                {
                    while (this.Serial.IsOpen)
                    {
                        this.ReadIncomingData();
                    }
                }
                catch
                {
                    // ignored
                }
            }) { Priority = ThreadPriority.Normal, IsBackground = true }.Start();
		}

        public byte ReadByte()
        {
            // Every read first waits until all written data is sent and acknowledged, so it can
            // also throw TimeoutException from SynchronizeUpTo.
            this.FlushOutcoming(true);
			this.Sync();

            DateTime start = DateTime.Now;
            // Polls every sleepDelay ms; with ReadTimeout 1000 it gives up after just over one
            // second of an empty queue.
            while (this.IncomingData.Count == 0)
            {
                if ((DateTime.Now - start).TotalMilliseconds > ReadTimeout)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(sleepDelay);
            }
            this.IncomingData.TryDequeue(out var read);
            return read;
        }

        public char ReadChar()
        {
            return (char)this.ReadByte();
        }

        /// <summary>
        /// Each byte is cast straight to a char. The '\n' is consumed but not returned, and a
        /// TimeoutException from ReadByte loses the characters gathered so far.
        /// </summary>
        public string ReadLine()
        {
            var currentLine = string.Empty;
            char read = (char)this.ReadByte();
            while (read != '\n')
            {
                currentLine += read;
                read = (char)this.ReadByte();
            }
            return currentLine;
        }

        /// <summary>
        /// SynchronizeUpTo(0) returns only when the queue is empty, so this blocks until every
        /// datagram is acknowledged.
        /// </summary>
        public void Sync()
        {
            this.FlushOutcoming(true);

            this.SynchronizeUpTo(0);
        }

        /// <summary>
        /// Write a single byte into the pending buffer.
        /// </summary>
        /// <remarks>
        /// Use Flush() in order to send it across.
        /// </remarks>
        /// <param name="data">Byte to write.</param>
		public void Write(byte data)
		{
            this.Write(new[] { data });
        }

        /// <summary>
        /// Writes text to the pending buffer.
        /// </summary>
        /// <param name="text">Data to write to the port.</param>
        public void Write(string text)
        {
            this.Write(encoding.GetBytes(text));
        }

        /// <summary>
        /// Writes a an array of byte to the pending buffer.
        /// </summary>
        /// <param name="data">Data to write to the port.</param>
        public void Write(params byte[] data)
        {
            // Only full datagrams go out here. With DatagramMaxLength 10, writing 25 bytes sends
            // two datagrams and keeps 5 bytes pending until Flush, Sync or a read.
            this.OutcomingData.AddRange(data);
            this.FlushOutcoming(false);
        }

        public void WriteLine(string text)
        {
            this.Write(encoding.GetBytes(text + '\n'));
        }

        /// <summary>
        /// With all set, the whole buffer goes out in one pass, and the method returns even when
        /// the buffer started empty. Otherwise it takes one DatagramMaxLength chunk per loop until
        /// fewer bytes than that remain.
        /// </summary>
        private void FlushOutcoming(bool all)
		{
			while (all || this.OutcomingData.Count >= DatagramMaxLength)
            {
                this.StatusChanged?.Invoke(this.GetStatusDescription());
                List<byte> data = null;
                if (all)
                {
                    data = this.OutcomingData;
                    this.OutcomingData = new List<byte>();
                }
                else
                {
                    data = this.OutcomingData.Take(DatagramMaxLength).ToList();
                    this.OutcomingData.RemoveRange(0, Math.Min(this.OutcomingData.Count, DatagramMaxLength));
                }

                var datagrams = this.GetDatagrams(data);
                foreach (var dataGram in datagrams)
				{
					//1 we wait that everything previous was received in this block
					this.SynchronizeUpTo(this.MaxAheadDatagrams);
					this.SentDatagramsCount++;
					//2 we send the datagram
					this.SendDatagram(dataGram, false);
				}

				if (this.OutcomingData.Count == 0)
					return;
			}
		}

		/// <summary>
		/// Lazy, so each chunk is numbered only when FlushOutcoming reaches it; the CRC covers
		/// PacketId, Length, then the payload.
		/// </summary>
		private IEnumerable<DataGram> GetDatagrams(List<byte> data)
        {
            var i = 0;
            while (i < data.Count)
			{
				var dataGram = new DataGram
				{
					Data = data.Skip(i).Take((this.DatagramMaxLength)).ToArray()
				};

				dataGram.Length = (byte) dataGram.Data.Length;
                if (dataGram.Length > 0)
                {
                    if (this.currentPacketId == -1)
                    {
                        dataGram.PacketId = 255;
                        this.currentPacketId = 128;
                    }
                    else
                    {
                        // From 128 the ids cycle as (128+1)%129 = 0, then 1 up to 128, so 255 is
                        // used only for the first datagram of an instance.
                        this.currentPacketId = (this.currentPacketId + 1) % 129;
                        dataGram.PacketId = (byte)this.currentPacketId;
                    }

                    dataGram.CRC = CRC8.ComputeChecksum(new []{dataGram.PacketId, dataGram.Length}, dataGram.Data);
                    yield return dataGram;
                }

                i += this.DatagramMaxLength;
			}
		}

        /// <summary>
        /// Reads one frame per call: a type byte, then a type-specific body. Any exception abandons
        /// the frame silently.
        /// </summary>
        private void ReadIncomingData()
		{
			try
            {
				byte type = (byte)this.Serial.ReadByte();
				this.ReceivedDatagramsCount++;
				if (type == 0x03) //ACK
				{
					//ACK Packet
                    byte packetId = (byte)this.Serial.ReadByte();
                    // ACKs are matched only against the queue head, so they must arrive in send
                    // order; any other id only raises ACQArrived.
                    if (this.SentDatagrams.Count > 0)
                    {//ACK
                        this.ACQArrived?.Invoke(packetId);
                        //We throw away the oldest packet if it has this packetId
                        if (this.SentDatagrams.TryPeek(out var dataGram) && dataGram.PacketId == packetId)
                        {
                            this.SentDatagrams.TryDequeue(out dataGram);
                        }
                    }
				}
				else if (type == 0x04 || type == 0x05) //NACK
				{
					//NACK Packet
                    byte packetId = (byte)this.Serial.ReadByte();
					// Only 0x04 raises NACQArrived, passing this count as its second argument, and
					// triggers a full resend; both types count as failures.
					byte numBytes = (byte)this.Serial.ReadByte();

                    if (type == 0x04)
                    {//NACK
                        this.NACQArrived?.Invoke(packetId, numBytes, 0); 
                        this.ReemitAll();
                    }
                    this.FailedDatagramsCount++;
                }
				else if (type == 0x06) //String data
				{
					//Text packet
					List<byte> data = new List<byte>();
					// The payload reaches IncomingData only if the byte after it is 32.
					byte numBytes = (byte)this.Serial.ReadByte();
					for (int i = 0; i < numBytes; i++)
					{
						data.Add((byte)this.Serial.ReadByte());
					}
					byte terminator = (byte)this.Serial.ReadByte();
					if (terminator == 32)
					{
						foreach (var datum in data)
						{
							this.IncomingData.Enqueue(datum);
						}
					}
                }
                else if (type == 0x08) //Single byte
                {
                    //Single datum
                    byte datum = (byte)this.Serial.ReadByte();
                    this.IncomingData.Enqueue(datum);
                }
                else if (type == 0x09) //Custom packet
                {
                    // Event packet

                    byte packetType = (byte)this.Serial.ReadByte();
                    byte numBytes = (byte)this.Serial.ReadByte();

                    List<byte> data = new List<byte>();
                    for (int i = 0; i < numBytes; i++)
                    {
                        data.Add((byte)this.Serial.ReadByte());
                    }

                    // Handlers run on the thread pool, so a slow subscriber does not hold up ACK
                    // processing on the reader thread.
                    Task.Run(() =>
                    {
                        this.CustomPacketReceived?.Invoke(this, packetType, data.ToArray());
                    });
                }
                else if (type == 0x07) //Debug message
                {
                    // Event packet
                    List<byte> data = new List<byte>();
                    byte numBytes = (byte)this.Serial.ReadByte();
                    for (int i = 0; i < numBytes; i++)
                    {
                        data.Add((byte)this.Serial.ReadByte());
                    }

                    byte terminator = (byte)this.Serial.ReadByte();
					if (terminator == 32)
					{
						Task.Run(() =>
						 {
							 // Bytes become chars by a direct cast, not through the 1252 encoding.
							 this.DebugMessageArrived?.Invoke(new string(((data.Select(i => (char) i).ToArray()))));
						 });
					}
				}
            }
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resends a snapshot of every outstanding datagram in order, without queueing them again.
		/// It runs on the reader thread for a NACK and on the writer thread for a timeout.
		/// </summary>
		private void ReemitAll()
        {
            // Serializes resends from the reader thread (NACK) and the writer (timeout) with the
            // writer's sends.
            lock (this.lockObj)
            {
                var data = this.SentDatagrams.ToList();

                foreach (var datum in data)
                {
                    if (this.ReemitStatsEnabled)
                    {
                        this.ReemitedDatagramsCount++;
                    }

                    // necessary because of incomplete datagram is received.
                    this.SerialWrite(new string('\0', 4));
                    this.SendDatagram(datum, true);
                }
            }
        }

        private void SendDatagram(DataGram datagram, bool isRetry)
        {
			var data = datagram.GetData().ToArray();
			// Under the same lock as ReemitAll, so a resend on the reader thread cannot interleave
			// its bytes with a new datagram.
			lock (this.lockObj)
			{
				if (!isRetry)
				{
					// Enqueued before the write, so an ACK for this datagram always finds it
					// queued; a retry is already in the queue.
					this.SentDatagrams.Enqueue(datagram);
				}
				this.SerialWrite(data);
			}
		}

        private void SerialWrite(string data)
        {
            this.Serial.Write(data);
            this.Serial.BaseStream.Flush();
        }

        private void SerialWrite(byte[] data)
        {
            this.Serial.Write(data, 0, data.Length);
            this.Serial.BaseStream.Flush();
        }

        /// <summary>
        /// Waits until fewer than aheadDatagrams are outstanding, or none when it is 0 or 1. Each
        /// 100 ms without progress it resends everything and restarts the timer. With ReemitLimit
        /// 20 it throws after the 21st round, about 2.1 s.
        /// </summary>
        private void SynchronizeUpTo(int aheadDatagrams)
		{
			DateTime start = DateTime.Now;
			var waits = 0;
            while ((this.SentDatagrams.Count >= aheadDatagrams) && this.SentDatagrams.Count > 0)
            {
                Thread.Sleep(this.sleepDelay);
				if((this.SentDatagrams.Count >= aheadDatagrams) && this.SentDatagrams.Count > 0)
				{
					//We wait for a total of 100ms, then try a reemit
					if((DateTime.Now - start).TotalMilliseconds > 100)
					{
						waits++;
                        if (this.ReemitStatsEnabled)
                        {
                            this.ReemitedDatagramsDueToWait += this.SentDatagrams.Count;
                        }
                        this.ReemitAll();
						start = DateTime.Now;
					}

					if((this.SentDatagrams.Count >= aheadDatagrams) && this.SentDatagrams.Count > 0 && waits > this.ReemitLimit)
					{
						throw new TimeoutException();
					}
				}
            }
        }

        public delegate void CustomPacketReceivedDelegate(object sender, byte packetType, byte[] data);

        public delegate void MessageArrivedDelegate(string message);

        public delegate void NACKPacketEventDelegate(int lastValidPacketId, int reason, int infos);

        public delegate void PacketEventDelegate(int lastValidPacketId);

        public delegate void StatusChangedDelegate(string message);
    }
}
