// Stand-in for the Windows app-container loopback exemption helper: this machine has no UWP app
// containers, so it lists none and has no exemption to save.
using System.Collections.Generic;

namespace WoteverCommon.Loopback
{
    public class UWPLoopUtil
    {
        public List<AppContainer> Apps { get; } = new List<AppContainer>();

        public void SaveLoopbackState() { }

        public class AppContainer
        {
            public string displayName;
            public bool LoopUtil;
        }
    }
}
