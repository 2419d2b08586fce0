/*
 * Shows logged events in a live, bounded list. Each Logging control subscribes to the static
 * LogDispatcherAppender.Logging event when built and adds each incoming event to its LoggingModel
 * on the UI thread through its Dispatcher. A copy opened in its own window drops its own
 * subscription and shares the opener's model, so both views show one list fed by the opener's
 * handler.
 */
using log4net.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CylarixCommon.WPF.Log;

namespace SimHubWPF.Controls
{
    public class LoggingModel : INotifyPropertyChanged
    {
        private ObservableCollection<LoggingEvent> events;

        public ObservableCollection<LoggingEvent> Events
        {
            get => events;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same collection raises no notification, while a different one
                // does.
                if (Equals(events, value)) return;
                events = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Events)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// Logique d'interaction pour Logging.xaml
    /// </summary>
    public partial class Logging : UserControl
    {
        public Logging()
        {
            InitializeComponent();

            Model = new LoggingModel { Events = new ObservableCollection<LoggingEvent>() };
            this.DataContext = Model;

            LogDispatcherAppender.Logging += LogDispatcherAppender_Logging;
        }

        public LoggingModel Model { get; private set; }

        private void LogDispatcherAppender_Logging(object sender, LoggingEvent e)
        {
            try
            {
                // will not log erros here since it'll create a loop
                this.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // catch mecanism, because when the app is stopping the Dispatch will not be available anymore
                        if (Model.Events.Count > 500)
                        {
                            // Once the list holds more than 500 events the next one empties it
                            // first, so at 501 entries the next event leaves just 1, and the list
                            // never goes above 501.
                            Model.Events.Clear();
                        }

                        Model.Events.Add(e);
                    }
                    catch
                    {
                    }
                });
            }
            catch
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Model.Events.Clear();
        }

        private void ButtonOpenLogs_Click(object sender, RoutedEventArgs e)
        {
            // The path is relative, so it resolves against the process's current working
            // directory.
            Process.Start(".\\logs");
        }

        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            var win = new SimHub.Plugins.UI.Scaling.ScaledMetroWindowEx();

            var logging = new Logging();
            // The copy hides its own new-window button, so no further copy is opened from it.
            logging.newwindow.Visibility = Visibility.Collapsed;
            win.Title = "System logs";

            logging.Margin = new Thickness(10.0);
            win.Content = logging;

            // The copy subscribed in its constructor; removing that and giving it this Model keeps
            // each event from being added twice to the shared list.
            LogDispatcherAppender.Logging -= logging.LogDispatcherAppender_Logging;
            logging.Model = Model;
            logging.DataContext = Model;

            win.Show();
            // The size is set after Show and copies this control's current rendered size.
            win.Width = this.ActualWidth;
            win.Height = this.ActualHeight;
        }
    }
}
