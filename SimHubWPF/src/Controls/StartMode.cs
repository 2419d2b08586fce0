namespace SimHubWPF.Controls {
    /// <summary>
    /// Each member has an explicit value, so casting 0, 1 or 2 gives these modes.
    /// </summary>
    public enum StartMode {
        GameList = 0,
        RestoreLast = 1,
        SpecificPlugin = 2,
    }
}
