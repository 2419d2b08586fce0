using GameReaderCommon;

namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin called on every game data update, on the game manager's thread.
    /// </summary>
    public interface IDataPlugin : IPlugin
    {
        void DataUpdate(PluginManager pluginManager, ref GameData data);
    }
}
