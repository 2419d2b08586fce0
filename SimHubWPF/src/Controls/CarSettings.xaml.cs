using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// The per-car settings of the current game (saved by the game manager when it stops).
    /// </summary>
    public partial class CarSettings : UserControl
    {
        public CarSettings()
        {
            InitializeComponent();
        }
    }
}
