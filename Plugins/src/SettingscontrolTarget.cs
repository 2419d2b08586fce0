namespace SimHub.Plugins
{
    /// <summary>
    /// Where a plugin tab goes.
    /// </summary>
    public enum SettingscontrolTarget
    {
        ControlsTab,
        SettingsMenu
    }
}
