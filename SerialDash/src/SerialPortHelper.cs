/*
 * Filters the system's serial port names by ScanMode. BlackList drops listed ports, WhiteList
 * keeps only listed ones, and All, the default value 0, returns every port.
 */
#region

using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

#endregion

namespace SerialDash
{
    public static class SerialPortHelper
    {
        public static SerialScanMode ScanMode { get; set; }

        public static List<string> BlackList { get; set; }

        public static List<string> WhiteList { get; set; }

        public static string[] GetPortNames()
        {
            if (ScanMode == SerialScanMode.BlackList)
            {
                // Port names are upper-cased but list entries are not, so lists need upper-case
                // names. A list entry COM3 matches port com3, while an entry com3 matches nothing.
                return SerialPort.GetPortNames().Where(i => !BlackList.Contains(i.ToUpper())).ToArray();
            }

            if (ScanMode == SerialScanMode.WhiteList)
            {
                return SerialPort.GetPortNames().Where(i => WhiteList.Contains(i.ToUpper())).ToArray();
            }

            return SerialPort.GetPortNames();
        }
    }
}
