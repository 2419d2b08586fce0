using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// The program's main action button: a button in the theme's accent colour.
    /// </summary>
    public class SHButtonPrimary : Button
    {
        public SHButtonPrimary()
        {
            SetResourceReference(BackgroundProperty, "AccentColorBrush");
            SetResourceReference(ForegroundProperty, "WhiteBrush");
        }
    }
}
