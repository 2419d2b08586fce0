using System;
using System.Windows.Threading;

namespace WoteverCommon.WPF
{
    /// <summary>
    /// Runs an action on the calling thread's dispatcher at most once per interval: the first call
    /// starts the interval, later calls within it only replace the action, and the last one given
    /// runs when the interval ends.
    /// </summary>
    public class DebounceDispatcher
    {
        DispatcherTimer timer;
        Action<object> pending;

        public void Throttle(int interval, Action<object> action, object param = null)
        {
            pending = action;
            if (timer != null)
                return;
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), DispatcherPriority.ApplicationIdle, (s, e) =>
            {
                timer.Stop();
                timer = null;
                pending?.Invoke(param);
            }, Dispatcher.CurrentDispatcher);
        }
    }
}
