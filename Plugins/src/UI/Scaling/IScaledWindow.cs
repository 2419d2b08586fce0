namespace SimHub.Plugins.UI.Scaling
{
    /// <summary>
    /// A window whose content is shown at a user-chosen scale (1 = 100 %).
    /// </summary>
    public interface IScaledWindow
    {
        double GetScale();
    }
}
