using System.Linq;
using System.Runtime.InteropServices;

namespace GSIReader.Furidashi
 {
    // This is the fuidasi packet format as defined in the documentation v1.1 (from fuidashi_specification_release_11.pdf )
    // Make sure the values are in the same order
    [StructLayout(LayoutKind.Sequential, Pack=0x0001)]
    public struct FuridashiPacket_GameData_B
    {
        /// <summary>
        /// Pack 1 leaves no padding: 16 four-byte fields in declaration order, 64 bytes; reordering
        /// shifts every offset.
        /// </summary>
        public uint signature;
        public uint game_id;

        public float pitch;
        public float roll;
        public float headings; // in degrees relative to north

        public float acc_longitude;
        public float acc_latitude;
        public float acc_vertical;

        public float traction_loss;

        public float suspension_FR;
        public float suspension_FL;
        public float suspension_RR;
        public float suspension_RL;

        public float speed;
        public float RPM;
        public int gear;
    };

}
