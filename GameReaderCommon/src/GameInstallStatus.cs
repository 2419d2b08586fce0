namespace GameReaderCommon
{
    /// <summary>
    /// The states the install managers report; Unknown is the first member and therefore the
    /// default value. The install managers name the same states in their own words: those names
    /// are aliases, so the game list, which tests Configured and NotConfigured, sees them all.
    /// </summary>
    public enum GameInstallStatus
    {
        Unknown,
        NotSupported,
        Configured,
        NotConfigured,
        NotFound = NotSupported,
        Installed = Configured,
        ReadyToRun = Configured,
        ReadyForGame = Configured,
        ok = Configured,
        NotInstalled = NotConfigured,
        RequiresConfiguration = NotConfigured,
        DisabledForGame = NotConfigured,
        mismatch = NotConfigured,
        disabledForDifferentUDPPort = NotConfigured,
        fileAccessError = Unknown
    }
}
