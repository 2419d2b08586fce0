namespace SimHub.Plugins
{
    public delegate void GameStateChangedDelegate(bool running, PluginManager manager);
}
