/*
 * Shows a small live telemetry view by copying fields from each plugin manager data update into a
 * bound model.
 */
using GameReaderCommon;
using SimHub.Plugins;
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for TelemetryPreview.xaml
    /// </summary>
    public partial class TelemetryPreview : UserControl
    {
        TelemetryPreviewModel Model;
        public TelemetryPreview()
        {
            InitializeComponent();
            PluginManager.SDataUpdated += PluginManager_SDataUpdated;
            Model = new TelemetryPreviewModel();
            this.DataContext = Model;
            this.Loaded += TelemetryPreview_Loaded;
        }

        /// <summary>
        /// Reassigns the model on each load, restoring it if the data context was replaced.
        /// </summary>
        private void TelemetryPreview_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DataContext = Model;
        }

        private void PluginManager_SDataUpdated(ref GameData data, PluginManager manager)
        {
            var d = data.NewData;
            // Hides the interface when no game runs or there is no new data; with null data the
            // model keeps its last values.
            Model.ShowInterface = data.GameRunning && d != null;
            if (d == null) return;
            // Lap time is formatted as minutes, seconds and milliseconds, e.g. 1:23.456.
            Model.Speed = d.SpeedLocal; Model.Rpms = d.Rpms; Model.Gear = d.Gear; Model.LapTime = d.CurrentLapTime.ToString(@"m\:ss\.fff");
            Model.Clutch = d.Clutch; Model.Brake = d.Brake; Model.Throttle = d.Throttle; Model.Roll = d.OrientationRoll; Model.Pitch = d.OrientationPitch;
        }
    }
}
