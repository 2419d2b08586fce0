using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArqSerialLib;
using Xunit;

public class ArqSerialLibTests
{
    // Mono's SerialPort cannot open a pty (it sets DTR through an ioctl a pty refuses), so the frames
    // are taken from the datagrams ArqSerial builds before it writes them to the port.
    static List<byte[]> Frames(ArqSerial arq, params byte[] data)
    {
        var datagrams = (IEnumerable)typeof(ArqSerial).GetMethod("GetDatagrams", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(arq, new object[] { data.ToList() });
        return datagrams.Cast<object>().Select(d => ((IEnumerable<byte>)d.GetType().GetMethod("GetData").Invoke(d, null)).ToArray()).ToList();
    }

    [Fact]
    public void OutgoingFrameCarriesCrc8()
    {
        var arq = new ArqSerial("unused", 115200, datagramMaxLength: 3);
        var frames = Frames(arq, 0x10, 0x20, 0x30, 0x40);

        Assert.Equal(new byte[] { 1, 1, 255, 3, 0x10, 0x20, 0x30, CRC8.ComputeChecksum(255, 3, 0x10, 0x20, 0x30) }, frames[0]);
        Assert.Equal(new byte[] { 1, 1, 0, 1, 0x40, CRC8.ComputeChecksum(0, 1, 0x40) }, frames[1]);
        Assert.NotEqual(frames[0][7], CRC8.ComputeChecksum(255, 3, 0x10, 0x21, 0x30));
        // A leading 0 with no escape byte before it is dropped.
        Assert.Equal(new byte[] { 5 }, ArqSerial.DecodePacketData(new List<byte> { 0, 5 }));
    }

    [Fact]
    public void DatagramTheDeviceNacksForItsCrcIsSentAgain()
    {
        using (var device = new DashDevice("E5F6", listed: false) { CorruptNextDatagram = true })
        {
            var arq = new ArqSerial(device.PortName, 115200);
            var nacks = 0;
            arq.NACQArrived += (id, reason, infos) => nacks++;
            arq.Open();
            try
            {
                arq.Write(3, (byte)'J');
                Assert.Equal(8, arq.ReadByte());
                Assert.Equal((1, 1L), (nacks, arq.FailedDatagramsCount));
                Assert.True(arq.ReemitedDatagramsCount >= 1);
                Assert.Equal(new byte[] { 3, (byte)'J' }, device.Received);
            }
            finally
            {
                arq.Close();
            }
        }
    }
}
