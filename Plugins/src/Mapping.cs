using System.ComponentModel;

namespace SimHub.Plugins
{
    /// <summary>
    /// Runs the Target action when the Trigger event (or input) fires in a game the restriction
    /// allows; a null restriction allows every game.
    /// </summary>
    public class Mapping : INotifyPropertyChanged
    {
        string trigger, target;
        SupportedGameList gameRestriction;

        public string Trigger { get => trigger; set { trigger = value; OnPropertyChanged(nameof(Trigger)); } }
        public string Target { get => target; set { target = value; OnPropertyChanged(nameof(Target)); } }
        public SupportedGameList GameRestriction { get => gameRestriction; set { gameRestriction = value; OnPropertyChanged(nameof(GameRestriction)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
