namespace GameReaderCommon.Enums
{
    /// <summary>
    /// Stored or compared by numeric value, so new members should be added at the end; inserting
    /// one in the middle shifts the numbers of all later members.
    /// </summary>
    public enum FFBType
    {
        /// <summary>
        /// This type is unknown
        /// </summary>
        Unknown,  
        /// <summary>
        /// Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        Vibration,
        /// <summary>
        /// Left Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        LeftVibration,
        /// <summary>
        /// Right Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        RightVibration,  
        /// <summary>
        /// Front Left Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        FrontLeftVibration,
        /// <summary>
        /// Front Right Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        FrontRightVibration,  
        /// <summary>
        /// Rear Left Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        RearLeftVibration,
        /// <summary>
        /// Rear Right Vibrations (combine on car engine vibration and on road textures)
        /// </summary>
        RearRightVibration,

        /// <summary>
        /// Lock wheel, for racing wheels, give the direction and lock only. For non racing wheels, modulates intensity by a percentage
        /// lock threshold
        /// </summary>
        WheelLock,
        /// <summary>
        /// wheel slide effect based on wheel angle to give direction, with higher intensity if acceleration is negative
        /// </summary>
        WheelSlide,
        /// <summary>
        /// Similar to wheel slide effect but uses the gas to compute intensity
        /// </summary>
        GasWheelSlide, 

        /// <summary>
        /// A force used for testing, with no game data behind it.
        /// </summary>
        TestForce, 
        /// <summary>
        /// Speed (only changes based on speed intensity)
        /// </summary>
        Speed,
        /// <summary>
        /// Idle vibrations at the wheel (at 0 RPM)
        /// </summary>
        Idle,  
        /// <summary>
        /// Gear change,
        /// </summary>
        Gear,
        /// <summary>
        /// Gives sense of limits to the rev counter to help shift. From idle vibration at 0 RMP up 
        /// to strong vibrations at redline. reacts also to launch controls.
        /// </summary>
        RPMPercent,
        /// <summary>
        /// Reverse gear effect, with higher intensity for racing wheels to give the sense of direction. 
        /// </summary>
        ReverseGearSpeed, 
        /// <summary>
        /// Acceleration and deceleration effects change their oscillation range and amplitude with
        /// speed.
        /// </summary>
        Acceleration,  //Acceleration related effect (sense of acceleration, oscillatiion range and amplitude based on speed)
        Deceleration,  //Deceleration related effect (sense of deceleration, oscillatiion range and amplitude based on speed)
        /// <summary>
        /// Effect based on road textures, made of tarmac cuts, tarmac texture, missing rumble strips detection and sense of direction for racing
        /// </summary>
        RoadTexture,
        /// <summary>
        /// Like vibrations but only the difference between left and right wheel vibrations
        /// </summary>
        LeftRightVibration, 
        /// <summary>
        /// Speed effect on the left weels only + sense of direction on textures
        /// </summary>
        SpeedLeft,
        /// <summary>
        /// Spedd effect on the right wheels only + sense of direction on textures
        /// </summary>
        SpeedRight,
        /// <summary>
        /// Virtual abs on real racing wheels
        /// </summary>
        VirtualAbs,
        /// <summary>
        /// Vibrate on heavy gear torque
        /// </summary>
        GearGrinding,
        /// <summary>
        /// These two come last and follow the WheelRumble and WheelSlip arrays in FeedbackData.
        /// </summary>
        Rumble,
        WheelSlip
    }
}
