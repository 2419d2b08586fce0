using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins
{
    /// <summary>
    /// Call counts and total time (ms) per measured piece of work, dumped to the log on exit.
    /// </summary>
    public static class PerfProfiler
    {
        static readonly ConcurrentDictionary<string, Entry> perfs = new ConcurrentDictionary<string, Entry>();

        public class Entry
        {
            public long Calls { get; internal set; }
            public double Time { get; internal set; }
        }

        public static void Add(string name, double milliseconds)
        {
            var entry = perfs.GetOrAdd(name, n => new Entry());
            lock (entry)
            {
                entry.Calls++;
                entry.Time += milliseconds;
            }
        }

        public static Dictionary<string, Entry> GetPerfs() => perfs.ToDictionary(i => i.Key, i => i.Value);
    }
}
