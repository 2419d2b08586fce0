/*
 * Builds the Uno board view from two panels of pin labels keyed by name. It makes both panels
 * visible, clears usage, and reports the code "uno".
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TemplateFiller;

namespace TemplateFiller.PinoutControls
{
    public partial class Uno : UserControl, IBoard
    {

        public Uno()
        {
            InitializeComponent();
            
            List<PinLabel> allPins = pinlabels.Children.OfType<PinLabel>().ToList();
            allPins.AddRange(pinlabels2.Children.OfType<PinLabel>().ToList());

            pinlabels.Visibility = System.Windows.Visibility.Visible;
            pinlabels2.Visibility = System.Windows.Visibility.Visible;

            // Pin names must be unique across both panels, because ToDictionary throws on a
            // duplicate key.
            PinsControls = allPins.ToDictionary(i=> i.PinName, i=> i);
            foreach (var p in PinsControls)
                p.Value.Usage = null;
        }
        public Dictionary<string, PinLabel> PinsControls { get; }
        public string Code { get { return "uno"; } }
    }
}
