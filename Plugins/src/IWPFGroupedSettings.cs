namespace SimHub.Plugins
{
    /// <summary>
    /// A settings plugin whose control goes in the shared "More" tab.
    /// </summary>
    public interface IWPFGroupedSettings : IWPFSettings
    {
    }
}
