using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace GameReaderCommon.Launcher.Default
{
    /// <summary>
    /// Logique d'interaction pour DefaultLauncherControl.xaml
    /// </summary>
    public partial class DefaultLauncherControl : UserControl
    {

        public DefaultLauncherControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user pick any file as the custom executable; cancelling leaves the path
        /// unchanged.
        /// </summary>
        private void MainGamePathPick_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".*";
            dialog.Filter = "All files|*.*";

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                (this.DataContext as DefaultLauncherSettings).CustomPath = dialog.FileName;
            }
        }
    }
}
