/*
 * Shows a live, filterable list of the plugin manager's visible generated properties with their
 * current values. A half-second timer rebuilds the list when the plugin manager instance or the
 * property count changes, then rewrites each entry's preview text from the current property value.
 * A second timer, at 100 ms, debounces typing in the filter box so that Refresh runs once typing
 * pauses. Both timers are created on Loaded and stopped, unhooked and dropped on Unloaded. A
 * formula editor keeps the last expression and interpreter between openings.
 */
#pragma warning disable CS0649
#pragma warning disable CS0169
#pragma warning disable CS1591

using GameReaderCommon;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Scaling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using WoteverCommon.WPF.Behaviors;
using MahApps.Metro.IconPacks;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for PropertyViewer2.xaml
    /// </summary>
    public partial class PropertyViewer2 : UserControl
    {

        /// <summary>
        /// Current entries of the list; null until the first rebuild, and that null is one of the
        /// conditions that makes the timer build it.
        /// </summary>
        List<EditorPropertyEntry> Properties;

        /// <summary>
        /// Hash code of the plugin manager instance at the last rebuild; a different value makes
        /// the next tick rebuild the list.
        /// </summary>
        private int lastHashCode;

        public bool Update
        {
            get { return (bool)GetValue(UpdateProperty); }
            set { SetValue(UpdateProperty, value); }
        }

        public static readonly DependencyProperty UpdateProperty =
            DependencyProperty.Register("Update", typeof(bool), typeof(PropertyViewer2), new UIPropertyMetadata(true, OnUpdateChanged));

        private static void OnUpdateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Interpreter handed to the formula editor, replaced by the editor's interpreter when it
        /// closes with OK.
        /// </summary>
        public Interpreter LastInterpreter { get; private set; } = new Interpreter();
        public PropertyViewer2()
        {
            InitializeComponent();

            // Each text change or key release turns the refresh timer off and on, which restarts
            // its 100 ms countdown, so Refresh runs only 100 ms after the last keystroke.
            this.PropertiesFilter.TextChanged += (a, b) =>
            {
                RefreshTimer.IsEnabled = false;
                RefreshTimer.IsEnabled = true;
            };
            this.PropertiesFilter.KeyUp += (a, b) =>
            {
                RefreshTimer.IsEnabled = false;
                RefreshTimer.IsEnabled = true;
            };
            this.Loaded += PropertyViewer2_Loaded;
            this.Unloaded += PropertyViewer2_Unloaded;
        }

        /// <summary>
        /// Stops, detaches and clears both timers so the next Loaded recreates them, and ticks no
        /// longer reach a control that has been unloaded.
        /// </summary>
        private void PropertyViewer2_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DispatcherTimer != null)
            {
                DispatcherTimer.Stop();
                DispatcherTimer.Tick -= DispatcherTimer_Tick;
                DispatcherTimer = null;
            }
            if (RefreshTimer != null)
            {
                RefreshTimer.Stop();
                RefreshTimer.Tick -= RefreshTimer_Tick;
                RefreshTimer = null;
            }
        }

        /// <summary>
        /// Timers are created only when missing, so a second Loaded does not add a second handler.
        /// The refresh timer stays disabled until the filter box starts it.
        /// </summary>
        private void PropertyViewer2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DispatcherTimer == null)
            {
                DispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                DispatcherTimer.Interval = TimeSpan.FromSeconds(.500);
                DispatcherTimer.Tick += DispatcherTimer_Tick;
                DispatcherTimer.IsEnabled = true;
            }
            if (RefreshTimer == null)
            {
                RefreshTimer = new System.Windows.Threading.DispatcherTimer();
                RefreshTimer.Interval = TimeSpan.FromSeconds(.100);
                RefreshTimer.Tick += RefreshTimer_Tick;
            }
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Disabling first makes each restart produce exactly one tick.
            RefreshTimer.IsEnabled = false;
            Refresh();
        }

        /// <summary>
        /// Rebuilds the entries with the filter applied to the list itself rather than through the
        /// view's Filter, then binds a new default view sorted by key and grouped by plugin name.
        /// Hidden properties are left out, and the support status sets the not-supported and
        /// computed flags.
        /// </summary>
        public async void Refresh()
        {
            this.Properties =

                           PluginManager.Instance.GeneratedProperties.Where(i => !i.Value.IsHidden).Select(i => new EditorPropertyEntry()
                           {
                               Key = i.Value.Name,
                               NotSupportedInCurrentGame=i.Value.SupportStatus==SupportStatus.NotSupportedInGame,
                               Computed=i.Value.SupportStatus==SupportStatus.Computed,
                           }).Where(item=> ContainsFilter(PropertiesFilter.Text, item)).ToList();

            PropertiesView = CollectionViewSource.GetDefaultView(this.Properties);
            PropertiesView.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
            PropertiesView.GroupDescriptions.Add(new PropertyGroupDescription("PluginName"));

            lstProperties.ItemsSource = PropertiesView;
           
        }


        public System.Windows.Threading.DispatcherTimer DispatcherTimer { get; private set; }

        public ICollectionView PropertiesView { get; private set; }
        public EditorPropertyEntry Result { get; private set; }
        public System.Windows.Threading.DispatcherTimer RefreshTimer { get; private set; }

        /// <summary>
        /// Runs every half second but does work only while visible. It rebuilds when there are no
        /// entries yet, the instance hash changed, or the property count differs from the last
        /// rebuild. For example, a plugin adding a property moves the count from 120 to 121 and
        /// triggers one rebuild. Every tick then refreshes the previews.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (IsVisible)
            {
                if ((PluginManager.Instance != null && this.Properties == null) ||
                        (PluginManager.Instance != null && lastHashCode != PluginManager.Instance.GetHashCode()) ||
                        PluginManager.Instance.GeneratedProperties.Count != lastcount)
                {
                    this.Properties =

                      PluginManager.Instance.GeneratedProperties.Where(i => !i.Value.IsHidden).Select(i => new EditorPropertyEntry()
                      {
                          Key = i.Value.Name,
                          NotSupportedInCurrentGame = i.Value.SupportStatus == SupportStatus.NotSupportedInGame,
                          Computed = i.Value.SupportStatus == SupportStatus.Computed,

                      }).ToList();

                    PropertiesView = CollectionViewSource.GetDefaultView(this.Properties);
                    PropertiesView.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
                    PropertiesView.GroupDescriptions.Add(new PropertyGroupDescription("PluginName"));


                    // Filtering goes through the view here, so the entry list stays complete and
                    // the previews below are updated for every entry, not only the shown ones.
                    PropertiesView.Filter =
                    item => ContainsFilter(this.PropertiesFilter.Text, item as EditorPropertyEntry)
                        ;

                    lastcount = PluginManager.Instance.GeneratedProperties.Count;

                    lstProperties.ItemsSource = PropertiesView;

                    lastHashCode = PluginManager.Instance.GetHashCode();

                }


                foreach (var p in Properties)
                {
                    var value = PluginManager.Instance.GetPropertyValue(p.Key);

                    // Null values show as the literal [NULL]; other values are formatted and
                    // assigned only when the text differs, so unchanged values raise no update.
                    if (value == null) 
                        p.Preview = "[NULL]";
                    else
                    {
                        var res = string.Format("{0}", value);
                        if (p.Preview != res)
                            p.Preview = string.Format("{0}", value);
                    }
                }
            }
        }
        public string LastExpression { get; private set; }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Null when the selection is not an entry.
            Result = lstProperties.SelectedItem as EditorPropertyEntry;
        }

        /// <summary>
        /// Keys containing gamerawdata, in any case, are rejected unless the advanced box is
        /// checked, even with a blank filter. The filter is split on semicolons, and each term is
        /// wrapped in asterisks for a Like match on lower-cased text, so one term matching anywhere
        /// is enough. For example, 'speed;gear' matches a key ending in Gear. A trailing semicolon
        /// leaves an empty term whose pattern ** matches every key.
        /// </summary>
        private bool ContainsFilter(string text, EditorPropertyEntry item)
        {
            if (!this.showAdvanced.IsChecked.GetValueOrDefault( )&& item.Key.ToLower().Contains("gamerawdata"))
                return false;
            if (string.IsNullOrWhiteSpace(text))
                return true;

            foreach (string i in text.Split(';'))
            {
                
              if( LikeOperator.LikeString(item.Key.ToLower(),"*" + i.ToLower()+"*",CompareMethod.Binary ))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Rebuilds at once so toggling the advanced box shows or hides raw game data entries
        /// without waiting for typing.
        /// </summary>
        private async void showAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            Refresh();

        }

        /// <summary>
        /// The clicked menu item's data context is the row's entry, whose key is copied.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText((((sender as FrameworkElement).DataContext as EditorPropertyEntry)).Key);

        }

        /// <summary>
        /// Opens the binding editor on a numeric formula seeded with the last expression and
        /// interpreter. Only an OK close stores the edited ones back for the next opening.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var editor = new BindingEditor();
            var data = new DashboardBindingData()
            {
                Formula = LastExpression,
                AllowText = false,
                Mode = SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BindingMode.Full,
                TargetPropertyName = "Ncalc Tester",
                TargetType = typeof(double),

            };
            data.Formula.Interpreter = LastInterpreter;
            editor.DataContext = data;
          


            DashboardEditor.ShowChildWindow(this, editor, a =>
            {
                if (editor.OK)
                {
                    LastExpression = (editor.DataContext as DashboardBindingData).Formula.Expression;
                    LastInterpreter = (editor.DataContext as DashboardBindingData).Formula.Interpreter;
                }
            });
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Opens an independent viewer in its own window, sized to this control after Show.
        /// </summary>
        private void NewWindw_Click(object sender, RoutedEventArgs e)
        {
            ScaledMetroWindowEx w = new ScaledMetroWindowEx();
            w.Content = new PropertyViewer2();
            w.Title = "Properties";
            w.Show();
            
            w.Width = this.ActualWidth;
            w.Height = this.ActualHeight;
         }

        private void miCopyValue_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText((((sender as FrameworkElement).DataContext as EditorPropertyEntry)).Preview);

        }

        private void myPlotValue_Click(object sender, RoutedEventArgs e)
        {
            // The key is passed wrapped in square brackets.
            DataPlotter w = new DataPlotter("["+(((sender as FrameworkElement).DataContext as EditorPropertyEntry)).Key+ "]");
            w.Show();
        }
        bool behavioursAttached = false;
        private int lastcount = 0;

        private void lstProperties_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards against attaching the grouping and scroll behaviors again when the list
            // reloads.
            if (!behavioursAttached)
            {
                behavioursAttached = true;
                var behavior = new OverlayGroupingBehavior();
                behavior.Attach(sender as DependencyObject);

                var scrl = new ScrollIntoViewForListBox();
                scrl.Attach(sender as DependencyObject);

            }
        }
    }
}
