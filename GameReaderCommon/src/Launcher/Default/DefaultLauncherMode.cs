/*
 * Two launcher modes; Default is zero and therefore the default value.
 */
namespace GameReaderCommon.Launcher.Default
{
    public enum DefaultLauncherMode
    {
        Default,
        Custom,
    }
}
