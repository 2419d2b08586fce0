using System;
using log4net.Appender;
using log4net.Core;

namespace CylarixCommon.WPF.Log
{
    /// <summary>
    /// log4net appender that hands every logging event to the subscribers of Logging (the log
    /// viewer), on the thread that logged it.
    /// </summary>
    public class LogDispatcherAppender : AppenderSkeleton
    {
        public static event EventHandler<LoggingEvent> Logging;

        protected override void Append(LoggingEvent loggingEvent)
        {
            Logging?.Invoke(this, loggingEvent);
        }
    }
}
