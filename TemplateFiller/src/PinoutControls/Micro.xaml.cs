/*
 * Builds the Micro board view from one panel of pin labels keyed by name. It clears their usage
 * and reports the code "micro".
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TemplateFiller;

namespace TemplateFiller.PinoutControls
{
    public partial class Micro : UserControl, IBoard
    {

        public Micro()
        {
            InitializeComponent();
            var allPins = pinlabels.Children.OfType<PinLabel>().ToList();
            PinsControls = allPins.ToDictionary(i => i.PinName, i => i);
            foreach (var p in PinsControls)
                p.Value.Usage = null;
        }
        public Dictionary<string, PinLabel> PinsControls { get; }
        public string Code { get { return "micro"; } }
    }
}
