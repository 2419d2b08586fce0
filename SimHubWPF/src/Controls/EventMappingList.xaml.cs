/*
 * Lets the user reorder, edit, add and delete event-to-action mappings in a list whose DataContext
 * must be an ObservableCollection<Mapping>, with each row's buttons bound to one Mapping. Row
 * handlers find their mapping through the sender's DataContext and its position through IndexOf,
 * then change the shared collection and reselect the moved row so it stays in view. Editing and
 * adding go through MappingPicker, which is offered only events and actions not marked Hidden, and
 * changes are persisted through PluginManager.SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using SimHub.Plugins;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour EventMappingList.xaml
    /// </summary>
    public partial class EventMappingList : UserControl
    {
        public EventMappingList()
        {
            InitializeComponent();
        }
        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a row template, so its DataContext is that row's Mapping.
            var item = (sender as FrameworkElement).DataContext as Mapping;

            var data = (this.DataContext as ObservableCollection<Mapping>);
            var index = data.IndexOf(item);
            // IndexOf gives 0 for the first row and -1 for an item not in the list, and both skip
            // the move; for index 2 the item moves to 1, and data[1] is then that same item, which
            // gets selected and scrolled into view.
            if (index > 0)
            {
                data.Move(index, index - 1);

                listView.SelectedItem = data[index - 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }
            MainWindow.PluginManager.SaveSettings();
        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var content = ((ListBoxItem)sender).Content;
            if(content is Mapping mapping)
            {
                var dlg = new MappingPicker();
                // The callback writes the picked fields back onto the existing Mapping object
                // instead of replacing it, so its place in the list is kept.
                dlg.ShowDialog(MainWindow.PluginManager, MainWindow.PluginManager.GeneratedEvents.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                               MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(), mapping, (newmapping) =>
                {
                    mapping.Trigger = newmapping.Trigger;
                    mapping.Target = newmapping.Target;
                    mapping.GameRestriction = newmapping.GameRestriction;
                    MainWindow.PluginManager.SaveSettings();
                });
            }
            MainWindow.PluginManager.SaveSettings();
        }
        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer removes the row; the save below runs either way.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this mapping ?", "Confirm delete", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var item = (sender as FrameworkElement).DataContext as Mapping;
                var data = (this.DataContext as ObservableCollection<Mapping>);
                data.Remove(item);
            }

            MainWindow.PluginManager.SaveSettings();
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as Mapping;

            var data = (this.DataContext as ObservableCollection<Mapping>);
            var index = data.IndexOf(item);
            // With 3 items, index 1 moves to 2; index 2 is the last row and stays in place.
            if (index < data.Count - 1)
            {
                data.Move(index, index + 1);

                listView.SelectedItem = data[index + 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }

            MainWindow.PluginManager.SaveSettings();
        }

        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new MappingPicker();
            // The picker starts from a blank Mapping whose GameRestriction is an empty
            // SupportedGameList rather than null.
            dlg.ShowDialog(MainWindow.PluginManager, MainWindow.PluginManager.GeneratedEvents.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(),
                           MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(), new Mapping { GameRestriction = new SupportedGameList() }, (newmapping) =>
                           {
                               // A null result is treated as nothing to add; otherwise the mapping
                               // is appended at the end, selected and saved.
                               if (newmapping != null)
                               {

                                   (this.DataContext as IList<Mapping>).Add(newmapping);
                                   listView.SelectedItem = newmapping;
                                   listView.ScrollIntoView(listView.SelectedItem);
                                   MainWindow.PluginManager.SaveSettings();
                               }
                           });
        }
    }
}
