/*
 * Holds one log4net logger, named after the Logging class itself, that the plugin writes errors
 * to.
 */
using System.Reflection;

namespace SimBin
{
    internal static class Logging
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
