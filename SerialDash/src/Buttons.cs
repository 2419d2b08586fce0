/*
 * Flags enum giving each of eight buttons its own bit, so any set of pressed buttons fits in one
 * combined mask.
 */
using System;


namespace SerialDash
{
    [Flags]
    public enum Buttons
    {
        ButtonNone =    0,
        Button1 =      1<<0,
        Button2 =       1<<1,
        Button3 =       1<<2,
        Button4 =       1<<3,
        Button5 =       1<<4,
        Button6 =       1<<5,
        Button7 =       1<<6,
        Button8 =       1<<7,
    }
}
