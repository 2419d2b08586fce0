/*
 * Registers five properties that are read fresh on each access, and builds a settings list of
 * their values at the time it is shown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins
{
    /// <summary>
    /// Publishes a few facts about this machine and process; the settings panel shows them. Always
    /// loaded.
    /// </summary>
    [PluginName("System informations")]
    public class SystemInfosProvider : IPlugin, IWPFSettings
    {
        const string Prefix = "SystemInfosProvider.";

        public void Init(PluginManager pluginManager)
        {
            pluginManager.AddProperty(Prefix + "CurrentDateTime", () => DateTime.Now);
            pluginManager.AddProperty(Prefix + "MachineName", () => Environment.MachineName);
            pluginManager.AddProperty(Prefix + "OSVersion", () => Environment.OSVersion.ToString());
            pluginManager.AddProperty(Prefix + "ProcessorCount", () => Environment.ProcessorCount);
            // The working set in bytes is divided by 1048576 (1024 × 1024), and integer division
            // drops the remainder; for example, 157286400 bytes gives 150.
            pluginManager.AddProperty(Prefix + "ProcessMemoryMB", () => Process.GetCurrentProcess().WorkingSet64 / 1048576);
        }

        /// <summary>
        /// The properties are only delegates, so nothing is released here.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
        }

        /// <summary>
        /// The list is a snapshot taken when the control is built and does not refresh; entries are
        /// sorted and shown without the prefix, as in "ProcessorCount: 8".
        /// </summary>
        public Control GetWPFSettingsControl(PluginManager pluginManager) => new ListBox
        {
            ItemsSource = pluginManager.GeneratedProperties.Keys.Where(i => i.StartsWith(Prefix)).OrderBy(i => i)
                .Select(i => i.Substring(Prefix.Length) + ": " + pluginManager.GetPropertyValue(i)).ToList()
        };
    }
}
