using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ProjectCarsListener.Packets
{
    /// <summary>
    /// A NUL-padded UTF-8 name of 64 bytes; cast to string for the text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sValue;

        public static explicit operator string(sParticipantName name) => name.sValue == null ? null : Encoding.UTF8.GetString(name.sValue).Split('\0').First();
    }
}
