// Stand-in for the InSimDotNet library (not served): the game's IS_RST (race start) packet.
namespace InSimDotNet.Packets
{
    public class IS_RST
    {
    }
}
