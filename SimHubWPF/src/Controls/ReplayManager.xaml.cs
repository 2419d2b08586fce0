/*
 * Lists replay entries from its data context and lets the user delete a replay file or pick one to
 * play. Play raises OK with the replay's path and then closes. The OK button raises it with null,
 * so a listener can tell a pick from a plain dismissal. Delete asks for confirmation, removes the
 * file and drops the entry from the bound collection.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using GameReaderCommon;
using System.Collections.ObjectModel;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for ReplayManager.xaml
    /// </summary>
    public partial class ReplayManager : ChildWindow
	{
        /// <summary>
        /// Argument is the chosen replay path, or null when closed through the OK button.
        /// </summary>
        public event EventHandler<string> OK;

        public ReplayManager()
        {
            InitializeComponent();
            this.Scale();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.OK != null)
            {
                this.OK.Invoke(this, null);
            }
            this.Close();
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            
        }
       
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The row's data context is its replay entry. The window's data context must be the
            // observable collection holding it, or the removal below fails.
            ReplayEntry replay =  (sender as FrameworkElement).GetDataContext<ReplayEntry>();

            MessageBoxResult result = MessageBox.Show("Are your sure to want to delete this replay ?", "Confirmation",MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                File.Delete(replay.Path);
                this.GetDataContext<ObservableCollection<ReplayEntry>>().Remove(replay);
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            ReplayEntry replay = (sender as FrameworkElement).GetDataContext<ReplayEntry>();
            if (this.OK != null)
            {
                this.OK.Invoke(this, replay.Path);
            }
            this.Close();
        }
    }
}
