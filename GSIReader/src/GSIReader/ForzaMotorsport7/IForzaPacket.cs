using GSIReader.ForzaMotorsport7;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// An abstraction of the different packet formats that contain the same core payload
    /// </summary>
    public interface IForzaPacket
    {
        /// <summary>
        /// Provides access to the common Forza Packet structure
        /// </summary>
        /// <returns>The common ForzaPacket is returned, implementations will return their common section</returns>
        ForzaPacket GetCommon();

        /// <summary>
        /// If the packet format includes the dash payload, return reference to it
        /// </summary>
        /// <returns>The dash packet or null in situations where this is not included in the packet</returns>
        Dash GetDash();
    }
}
