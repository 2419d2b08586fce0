namespace GameReaderCommon.Enums
{
    /// <summary>
    /// Wheel force feedback placement, if one FFB is for example based on Y oscillation and the Y axis is on the 
    /// right, the type might be SpeedLeft, vibration depending on speed and engine vibration on the left side,
    /// but SpeedRight with a small intensity for road textures and gravel.
    /// </summary>
    public enum FFBPlacement
    {
        /// <summary>
        /// Covers the whole device, the two axles, the two sides, and each single corner.
        /// </summary>
        All,
        Front, 
        Rear,
        Left,
        Right, 
        FrontLeft,
        FrontRight, 
        RearLeft,
        RearRight
    }
}
