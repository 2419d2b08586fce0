using System;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Asks for the recording options; OK tells whether recording should start.
    /// </summary>
    public partial class RecordSettings : ChildWindow
    {
        public event EventHandler<bool> OK;

        public RecordSettings()
        {
            InitializeComponent();
        }

        private void Record_Click(object sender, RoutedEventArgs e)
        {
            Close();
            OK?.Invoke(this, true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            OK?.Invoke(this, false);
        }
    }
}
