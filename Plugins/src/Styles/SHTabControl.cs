using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// The program's TabControl, with the theme's TabControl look.
    /// </summary>
    public class SHTabControl : TabControl
    {
    }
}
