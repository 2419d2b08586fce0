namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// The persistent best-lap tracker's setting: use the all-time best lap when the session has
    /// none. Only the setting is in this build; the window sets it from its saved value.
    /// </summary>
    public class PersistantTrackerPlugin
    {
        public static bool UseATBestWhenNoSessionBest { get; set; }
    }
}
