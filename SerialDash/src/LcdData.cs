using System.Collections.Generic;

namespace SerialDash
{
    /// <summary>
    /// The drawing commands of one graphic LCD's frame (PROTOCOL_COMMAND_NOKIALCD sub-commands and
    /// their arguments), sent when the frame ends.
    /// </summary>
    public class LcdData
    {
        public List<byte> Commands { get; } = new List<byte>();

        public void Clear()
        {
            Commands.Clear();
            Commands.Add(DashProtocol.PROTOCOL_COMMAND_NOKIALCD_CLEAR);
        }

        public void DrawLine(int x0, int y0, int x1, int y1)
        {
            Commands.AddRange(new[] { DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DRAW_LINE, (byte)x0, (byte)y0, (byte)x1, (byte)y1 });
        }
    }
}
