namespace SimHub.Plugins
{
    /// <summary>
    /// Whether the current game supplies a property, or the host works it out from other values.
    /// </summary>
    public enum SupportStatus
    {
        Supported,
        NotSupportedInGame,
        Computed
    }
}
