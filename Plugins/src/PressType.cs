namespace SimHub.Plugins
{
    /// <summary>
    /// How an input was pressed: a release before PluginManager's long-press delay is Short.
    /// </summary>
    public enum PressType
    {
        Short,
        Long
    }
}
