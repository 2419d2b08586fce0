using System.Windows.Media;

namespace SimHub.Plugins
{
    /// <summary>
    /// A settings plugin shown as its own main menu entry; IconName is an icon kind name (null
    /// gives the default icon), entries are sorted by Priority.
    /// </summary>
    public interface IMainMenu : IWPFSettings
    {
        string IconName { get; }
        int Priority { get; }
        ImageSource PictureIcon { get; }
    }
}
