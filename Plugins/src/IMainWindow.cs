namespace SimHub.Plugins
{
    /// <summary>
    /// Marks the program's main window.
    /// </summary>
    public interface IMainWindow
    {
    }
}
