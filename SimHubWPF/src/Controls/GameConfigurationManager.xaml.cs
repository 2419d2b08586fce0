using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Edits one game's reader, UDP port and forwards, tyre wear minimum and install folder; the
    /// caller applies them when the window closes.
    /// </summary>
    public partial class GameConfigurationManager : ChildWindow
    {
        public GameConfigurationManager(SupportedGameManager game)
        {
            InitializeComponent();
            DataContext = game;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
