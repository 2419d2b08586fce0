namespace GameReaderCommon
{
    /// <summary>
    /// GameNotDetected is the first member and therefore the default value.
    /// </summary>
    public enum GameInstallStatus
    {
        GameNotDetected,
        GameNotConfigured,
        GameConfigured,
        GameDetectionError,
        GameInstalled
    }
}
