/*
 * Enums that choose which serial ports are scanned, which port implementation is used, and the
 * colour of a single LED.
 */
#region


#endregion

namespace SerialDash
{
    public enum SerialScanMode
    {
        All,
        WhiteList,
        BlackList
    }
    
    public enum SerialPortProvider
    {
        MS,
    }

   
    public enum LedColor
    {
        Green = 0,
        Red,
        None,
        Yellow,
    }
}
