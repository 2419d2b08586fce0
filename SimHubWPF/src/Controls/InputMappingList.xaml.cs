/*
 * Lets the user reorder, edit, add and delete input-to-action mappings in a list whose DataContext
 * must be an ObservableCollection<InputMapping>, with each row's buttons bound to one
 * InputMapping. Reorder and delete act on that shared collection at the position found with
 * IndexOf, and a moved row is reselected and scrolled into view. Editing and adding go through
 * MappingPicker.ShowInputDialog, which is offered every generated input but only actions not
 * marked Hidden. Only the edit and add callbacks call PluginManager.SaveSettings; reordering and
 * deleting change just the bound collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimHub.Plugins;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour InputMappingList.xaml
    /// </summary>
    public partial class InputMappingList : UserControl
    {
        public InputMappingList()
        {
            InitializeComponent();
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's InputMapping because it sits inside the row
            // template.
            var item = (sender as FrameworkElement).DataContext as InputMapping;

            var data = (this.DataContext as ObservableCollection<InputMapping>);
            var index = data.IndexOf(item);
            // Index 0 (first row) and -1 (not found) leave the list as it is; index 3 moves the
            // item to 2 and selects data[2], which is the moved item.
            if (index > 0)
            {
                data.Move(index, index - 1);

                listView.SelectedItem = data[index - 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }
        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var content = ((ListBoxItem)sender).Content;
            if (content is InputMapping mapping)
            {
                var dlg = new MappingPicker();
                // The callback copies Trigger, Target, PressType and GameRestriction onto the
                // existing object, so its list position is kept; a null result copies nothing, but
                // settings are still saved.
                dlg.ShowInputDialog(MainWindow.PluginManager, MainWindow.PluginManager.GeneratedInputs.Select(i => i.Key).ToList(),
                                    MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(), mapping, (newmapping) =>
                                    {
                                        if (newmapping != null)
                                        {
                                            mapping.Trigger = newmapping.Trigger;
                                            mapping.Target = newmapping.Target;
                                            mapping.PressType = newmapping.PressType;
                                            mapping.GameRestriction = newmapping.GameRestriction;
                                        }
                                        MainWindow.PluginManager.SaveSettings();
                                    });
            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The row is removed only on Yes, and nothing is saved here.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this mapping ?", "Confirm delete", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var item = (sender as FrameworkElement).DataContext as InputMapping;
                var data = (this.DataContext as ObservableCollection<InputMapping>);
                data.Remove(item);
            }
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as InputMapping;

            var data = (this.DataContext as ObservableCollection<InputMapping>);
            var index = data.IndexOf(item);
            // With 4 items, index 2 moves to 3; index 3 is the last row and stays.
            if (index < data.Count - 1)
            {
                data.Move(index, index + 1);

                listView.SelectedItem = data[index + 1];
                listView.ScrollIntoView(listView.SelectedItem);
            }
        }

        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new MappingPicker();
            // The picker starts from a fresh InputMapping with its default field values.
            dlg.ShowInputDialog(MainWindow.PluginManager, MainWindow.PluginManager.GeneratedInputs.Select(i => i.Key).ToList(),
                                MainWindow.PluginManager.GeneratedActions.Where(i => !i.Value.Hidden).Select(i => i.Key).ToList(), new InputMapping(), (newmapping) =>
                                {
                                    // Null means nothing was picked, so the list is left unchanged
                                    // and nothing is saved; otherwise the mapping is appended,
                                    // selected and saved.
                                    if (newmapping == null)
                                    {
                                        return;
                                    }
                                    (this.DataContext as IList<InputMapping>).Add(newmapping);
                                    listView.SelectedItem = newmapping;
                                    listView.ScrollIntoView(listView.SelectedItem);
                                    MainWindow.PluginManager.SaveSettings();
                                });
        }
    }
}
