/*
 * Signature of the handlers PluginManager runs after the plugins on each data update.
 */
using GameReaderCommon;

namespace SimHub.Plugins
{
    public delegate void SDataUpdatedDelegate(ref GameData data, PluginManager manager);
}
