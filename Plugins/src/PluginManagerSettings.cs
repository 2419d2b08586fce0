using System.Collections.ObjectModel;

namespace SimHub.Plugins
{
    /// <summary>
    /// The plugin manager's saved settings: which inputs and events trigger which actions.
    /// </summary>
    public class PluginManagerSettings
    {
        public ObservableCollection<InputMapping> InputActionMapping { get; set; } = new ObservableCollection<InputMapping>();
        public ObservableCollection<Mapping> EventActionMapping { get; set; } = new ObservableCollection<Mapping>();
    }
}
