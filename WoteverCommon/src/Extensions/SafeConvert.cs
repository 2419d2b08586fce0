using System;
using System.Globalization;

namespace WoteverCommon.Extensions
{
    public static class SafeConvert
    {
        /// <summary>
        /// 0 for null or for a value that does not convert.
        /// </summary>
        public static int ToInt32(object value)
        {
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }
    }
}
