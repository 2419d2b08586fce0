namespace GameReaderCommon
{
    /// <summary>
    /// The states the install managers report; Unknown is the first member and therefore the
    /// default value.
    /// </summary>
    public enum GameInstallStatus
    {
        Unknown,
        NotFound,
        NotSupported,
        Installed,
        NotInstalled,
        Configured,
        NotConfigured,
        ReadyToRun,
        RequiresConfiguration,
        ReadyForGame,
        DisabledForGame,
        ok,
        mismatch,
        disabledForDifferentUDPPort,
        fileAccessError
    }
}
