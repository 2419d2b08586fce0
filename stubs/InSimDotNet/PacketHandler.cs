// Stand-in for the InSimDotNet library (not served): a handler bound to one InSim packet type.
namespace InSimDotNet
{
    public delegate void PacketHandler<TPacket>(InSim inSim, TPacket packet);
}
