/*
 * Declares a marker attribute with no data; only its presence on a member carries meaning.
 */
using System;

namespace GameReaderCommon
{
    public class HiddenAttribute : Attribute
    {
        public HiddenAttribute()
        {
        }
    }
}
