using System.Windows;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Pause and seek in the replay being played; ReplayClosed tells that the window was closed.
    /// </summary>
    public partial class ReplayControls : Window
    {
        public bool ReplayClosed { get; private set; }

        public ReplayControls()
        {
            InitializeComponent();
            Closed += (s, e) => ReplayClosed = true;
        }
    }
}
