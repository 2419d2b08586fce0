/*
 * Constants for the byte-level serial protocol: the model letters a device may report and the
 * command bytes the host writes. Most commands are ASCII letters cast to byte, while some are
 * small hex values. All are const, so their values are compiled into any code that uses them.
 */
#region


#endregion



namespace SerialDash
{
    public static class DashProtocol
    {
        public const int AutoAcqTrigger = 0x10;

        /// <summary>
        /// A and B carry the same description. The model constants are char, while the command
        /// constants are byte.
        /// </summary>
        public const char MODEL_A = 'a'; // Arduino Mega 2560 with Red TFT
        public const char MODEL_B = 'b'; // Arduino Mega 2560 with Red TFT
        public const char MODEL_C = 'c'; // Arduino Mega 2560 with BlueSlimShield
        public const char MODEL_D = 'd';
        public const char MODEL_F = 'f';
        public const char MODEL_G = 'g'; // Arduino Leonardo /Pro Micro
        public const char MODEL_H = 'h'; // Arduino Mega 2560 Blue LED
        public const char MODEL_I = 'i'; // Arduino Mega 2560 with NOKIA 5110 LCD

        /// <summary>
        /// 'j' is the letter after 'i', the highest model letter listed above.
        /// </summary>
        public const char MODEL_LastModel = 'j';

        public const byte PROTOCOL_COMMAND_ACQ = (byte)'A';
        public const byte PROTOCOL_COMMAND_ADDITIONALBUTTONSCOUNT = (byte)'J';
        public const byte PROTOCOL_COMMAND_EXPANDED = (byte)'X';
        public const byte PROTOCOL_COMMAND_BOOST = (byte)'U';
        public const byte PROTOCOL_COMMAND_GETBUTTONS = (byte)'C';
        public const byte PROTOCOL_COMMAND_GETDEVICENAME = (byte)'N';
        public const byte PROTOCOL_COMMAND_GETUNIQUEID = (byte)'I';

        /// <summary>
        /// This is the digit character '0' (0x30), not the zero byte held by
        /// PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR.
        /// </summary>
        public const byte PROTOCOL_COMMAND_GETFEATURES = (byte)'0'; // I KNOW, IT'S A ZERO...
        public const byte PROTOCOL_COMMAND_HEADER = 0x03; // Datagram Header
        public const byte PROTOCOL_COMMAND_HELLO = 0x31;

        public const byte PROTOCOL_COMMAND_MODULECOUNT = 0x32;

        /// <summary>
        /// Values repeat between command groups. 'C' serves GETBUTTONS, MOTORS_COUNT,
        /// NOKIALCD_CLEAR and ROTARYENCODER_COUNT, and 'R' serves several others. One switch over
        /// these constants would therefore not compile because of duplicate case labels, and a
        /// received byte cannot be mapped back to a single name.
        /// </summary>
        public const byte PROTOCOL_COMMAND_MOTORS = (byte)'V';
        public const byte PROTOCOL_COMMAND_MOTORS_COUNT = (byte)'C';
        public const byte PROTOCOL_COMMAND_MOTORS_SENDDATA = (byte)'S';

        public const byte PROTOCOL_COMMAND_NOKIALCD = (byte)'K';
        public const byte PROTOCOL_COMMAND_NOKIALCD_CLEAR = (byte)'C';
        public const byte PROTOCOL_COMMAND_NOKIALCD_COUNT = (byte)'N';
        public const byte PROTOCOL_COMMAND_NOKIALCD_COUNTOLED = (byte)'O';
        public const byte PROTOCOL_COMMAND_NOKIALCD_DISPLAY = (byte)'D';
        public const byte PROTOCOL_COMMAND_NOKIALCD_DRAW_LINE = (byte)'L';
        public const byte PROTOCOL_COMMAND_NOKIALCD_DRAW_TICK_LINE = (byte)'T';
        public const byte PROTOCOL_COMMAND_NOKIALCD_FILL_RECTANGLE = (byte)'F';
        public const byte PROTOCOL_COMMAND_NOKIALCD_PRINT = (byte)'P';
        public const byte PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR = (byte)0;
        public const byte PROTOCOL_COMMAND_NOKIALCD_RECTANGLE = (byte)'R';

        public const byte PROTOCOL_COMMAND_RGBLEDCOUNT = 0x34;
        public const byte PROTOCOL_COMMAND_ROTARYENCODER = (byte)'R';
        public const byte PROTOCOL_COMMAND_ROTARYENCODER_COUNT = (byte)'C';
        public const byte PROTOCOL_COMMAND_ROTARYENCODER_READ = (byte)'R';

        public const byte PROTOCOL_COMMAND_SENDDISPLAY = 0x33;
        public const byte PROTOCOL_COMMAND_SENDLCD = (byte)'L';
        public const byte PROTOCOL_COMMAND_SENDLEDMATRIX = (byte)'M';
        /// <summary>
        /// 'R' again: SENDMATRIXRGB, ROTARYENCODER, ROTARYENCODER_READ and NOKIALCD_RECTANGLE all
        /// hold the same byte.
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDMATRIXRGB = (byte)'R'; // Send Matrix data, RGB
        public const byte PROTOCOL_COMMAND_SENDRGB = 0x36;
        public const byte PROTOCOL_COMMAND_SENDSIMPLEDISPLAY = (byte)'S';
        public const byte PROTOCOL_COMMAND_SENDTEXT = 0x35;

        public const byte PROTOCOL_COMMAND_SETBAUDRATE = 0x38;

        public const byte PROTOCOL_COMMAND_SIMPLEMODULECOUNT = (byte)'B';
        public const byte PROTOCOL_COMMAND_TACHIMETER = (byte)'T';
        public const byte PROTOCOL_COMMAND_USERPROTOCOL = (byte)'P';
    }
}
