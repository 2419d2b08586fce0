namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin is created by the plugin manager with its parameterless constructor, initialised
    /// once, and ended when the manager ends (game switch or exit).
    /// </summary>
    public interface IPlugin
    {
        void Init(PluginManager pluginManager);
        void End(PluginManager pluginManager);
    }
}
