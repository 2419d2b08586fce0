using System.Reflection;

namespace SimHub
{
    /// <summary>
    /// Single log4net logger shared by the program's parts, named after the Logging type.
    /// </summary>
    public static class Logging
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static log4net.ILog Current
        {
            get
            {
                return Log;
            }
        }
    }
}
