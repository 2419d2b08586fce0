using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// One property in the property viewer: its name, support in the current game and the text of
    /// its last value; PluginName (the name's first part) groups the list.
    /// </summary>
    public class EditorPropertyEntry : INotifyPropertyChanged
    {
        string preview;

        public string Key { get; set; }
        public bool NotSupportedInCurrentGame { get; set; }
        public bool Computed { get; set; }
        public string PluginName => Key?.Split('.')[0];
        public string Preview { get => preview; set { preview = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Preview))); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
