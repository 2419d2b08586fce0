/*
 * Dialog with two buttons that each close the window and record in fromScratch which one was
 * pressed, so the caller can read the choice once the window has closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace TemplateFiller
{
    /// <summary>
    /// Logique d'interaction pour RestoreLastPreset.xaml
    /// </summary>
    public partial class RestoreLastPreset : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Set to false by Button_Click and to true by Button_Click_1, and left false if the window
        /// is closed any other way.
        /// </summary>
        public bool fromScratch;
        public RestoreLastPreset()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            fromScratch = false;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            fromScratch = true;
            this.Close();
        }
    }
}
