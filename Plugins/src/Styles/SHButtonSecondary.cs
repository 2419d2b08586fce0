using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// The program's Button, with the theme's Button look.
    /// </summary>
    public class SHButtonSecondary : Button
    {
    }
}
