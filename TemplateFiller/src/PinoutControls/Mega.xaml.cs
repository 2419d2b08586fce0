/*
 * Builds the Mega board view by collecting pin labels from six panels into one name-keyed
 * dictionary. It clears their usage and reports the board code "mega" for matching template pin
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TemplateFiller;

namespace TemplateFiller.PinoutControls
{
    public partial class Mega : UserControl, IBoard
    {
        public Mega()
        {
            InitializeComponent();

            // Panels are added in this fixed order. ToDictionary needs unique PinName values
            // across all six panels and throws on a duplicate.
            List<PinLabel> allPins = pinlabels2.Children.OfType<PinLabel>().ToList();
            allPins.AddRange(pinlabels1.Children.OfType<PinLabel>().ToList());
            allPins.AddRange(pinlabels3.Children.OfType<PinLabel>().ToList());
            allPins.AddRange(pinlabels4.Children.OfType<PinLabel>().ToList());
            allPins.AddRange(pinlabels5.Children.OfType<PinLabel>().ToList());
            allPins.AddRange(pinlabels.Children.OfType<PinLabel>().ToList());

            // Only these two panels are set visible here. The others keep whatever visibility the
            // markup gives them.
            pinlabels.Visibility = System.Windows.Visibility.Visible;
            pinlabels3.Visibility = System.Windows.Visibility.Visible;

            PinsControls = allPins.ToDictionary(i => i.PinName, i => i);
            foreach (var p in PinsControls)
                p.Value.Usage = null;
        }

        public Dictionary<string, PinLabel> PinsControls { get; }
        public string Code { get { return "mega"; } }
    }
}
