using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// The program's TabItem, with the theme's TabItem look.
    /// </summary>
    public class SHTabItem : TabItem
    {
    }
}
