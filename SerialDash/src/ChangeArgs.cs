/*
 * Holds one shared PropertyChangedEventArgs per property name, so classes raising
 * INotifyPropertyChanged can pass a ready instance instead of allocating a new one on every
 * change. TachCalibrationPoint, for example, raises its Delta and RPM notifications from here.
 * Each field is static readonly and is created once, when the class is initialised. The instances
 * are never changed afterwards, so one object can go to any number of handlers. In every entry the
 * field name and its string are the same, but listeners compare only the string against property
 * names.
 */
#region

using System.ComponentModel;
using System.Runtime.InteropServices;

#endregion

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ChangeArgs
{
    /// <summary>
    /// Bound listeners read this string from PropertyName, so it must equal the raising property's
    /// name exactly. If a property is renamed and its string here is not, listeners keep watching
    /// for the old name.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AdditionalButtonsCount =
        new PropertyChangedEventArgs("AdditionalButtonsCount");

    internal static readonly PropertyChangedEventArgs BufferSize =
        new PropertyChangedEventArgs("BufferSize");

    internal static readonly PropertyChangedEventArgs ConnectedDevice =
        new PropertyChangedEventArgs("ConnectedDevice");

    internal static readonly PropertyChangedEventArgs ConnectedModel =
        new PropertyChangedEventArgs("ConnectedModel");

    internal static readonly PropertyChangedEventArgs Controller =
        new PropertyChangedEventArgs("Controller");

    internal static readonly PropertyChangedEventArgs CurrentBaudRate =
        new PropertyChangedEventArgs("CurrentBaudRate");

    internal static readonly PropertyChangedEventArgs DatagramMaxLength =
        new PropertyChangedEventArgs("DatagramMaxLength");

    /// <summary>
    /// TachCalibrationPoint's setters raise Delta and RPM, and only when the new value differs from
    /// the stored one.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Delta =
        new PropertyChangedEventArgs("Delta");

    /// <summary>
    /// Property names are compared case-sensitively, so this lower-case entry and DeviceName below
    /// are two distinct notifications. A listener waiting for one does not see the other.
    /// </summary>
    internal static readonly PropertyChangedEventArgs deviceName =
        new PropertyChangedEventArgs("deviceName");

    internal static readonly PropertyChangedEventArgs DeviceName =
        new PropertyChangedEventArgs("DeviceName");

    /// <summary>
    /// deviceUniqueId and UniqueId are separate entries with different strings, so raising one does
    /// not notify listeners of the other.
    /// </summary>
    internal static readonly PropertyChangedEventArgs deviceUniqueId =
        new PropertyChangedEventArgs("deviceUniqueId");

    internal static readonly PropertyChangedEventArgs disabled =
        new PropertyChangedEventArgs("disabled");

    internal static readonly PropertyChangedEventArgs displayModules =
        new PropertyChangedEventArgs("displayModules");

    internal static readonly PropertyChangedEventArgs ExpandedFeatures =
        new PropertyChangedEventArgs("ExpandedFeatures");

    internal static readonly PropertyChangedEventArgs FailedDatagramsCount =
        new PropertyChangedEventArgs("FailedDatagramsCount");

    internal static readonly PropertyChangedEventArgs Features =
        new PropertyChangedEventArgs("Features");

    internal static readonly PropertyChangedEventArgs GLCDCount =
        new PropertyChangedEventArgs("GLCDCount");

    internal static readonly PropertyChangedEventArgs HasBoost =
        new PropertyChangedEventArgs("HasBoost");

    internal static readonly PropertyChangedEventArgs HasGearMatrix =
        new PropertyChangedEventArgs("HasGearMatrix");

    internal static readonly PropertyChangedEventArgs HasI2CLcd =
        new PropertyChangedEventArgs("HasI2CLcd");

    internal static readonly PropertyChangedEventArgs HasPerformanceStatistics =
        new PropertyChangedEventArgs("HasPerformanceStatistics");

    internal static readonly PropertyChangedEventArgs HasRGBMatrix =
        new PropertyChangedEventArgs("HasRGBMatrix");

    internal static readonly PropertyChangedEventArgs HasSpeedo =
        new PropertyChangedEventArgs("HasSpeedo");

    internal static readonly PropertyChangedEventArgs HasTacho =
        new PropertyChangedEventArgs("HasTacho");

    internal static readonly PropertyChangedEventArgs InUse =
        new PropertyChangedEventArgs("InUse");

    internal static readonly PropertyChangedEventArgs IsBluetooth =
        new PropertyChangedEventArgs("IsBluetooth");

    internal static readonly PropertyChangedEventArgs IsLeonardo =
        new PropertyChangedEventArgs("IsLeonardo");

    /// <summary>
    /// The string is spelled exactly as the field is, so a raising property must use this same
    /// spelling for listeners to match it.
    /// </summary>
    internal static readonly PropertyChangedEventArgs MapDecription =
        new PropertyChangedEventArgs("MapDecription");

    internal static readonly PropertyChangedEventArgs MaxAheadDatagrams =
        new PropertyChangedEventArgs("MaxAheadDatagrams");

    internal static readonly PropertyChangedEventArgs MCUModel =
        new PropertyChangedEventArgs("MCUModel");

    internal static readonly PropertyChangedEventArgs MCUSignature =
        new PropertyChangedEventArgs("MCUSignature");

    internal static readonly PropertyChangedEventArgs Motors =
        new PropertyChangedEventArgs("Motors");

    internal static readonly PropertyChangedEventArgs MotorsBoard =
        new PropertyChangedEventArgs("MotorsBoard");

    internal static readonly PropertyChangedEventArgs MotorsCount =
        new PropertyChangedEventArgs("MotorsCount");

    internal static readonly PropertyChangedEventArgs OLEDCount =
        new PropertyChangedEventArgs("OLEDCount");

    internal static readonly PropertyChangedEventArgs PortName =
        new PropertyChangedEventArgs("PortName");

    /// <summary>
    /// The first letter of this string differs from the ReadButtons property of
    /// ISerialDashController. It therefore matches only a property spelled readButtons in lower
    /// case.
    /// </summary>
    internal static readonly PropertyChangedEventArgs readButtons =
        new PropertyChangedEventArgs("readButtons");

    internal static readonly PropertyChangedEventArgs ReceivedDatagramsCount =
        new PropertyChangedEventArgs("ReceivedDatagramsCount");

    internal static readonly PropertyChangedEventArgs ReemitedDatagramsCount =
        new PropertyChangedEventArgs("ReemitedDatagramsCount");

    internal static readonly PropertyChangedEventArgs ReemitedDatagramsDueToWait =
        new PropertyChangedEventArgs("ReemitedDatagramsDueToWait");

    internal static readonly PropertyChangedEventArgs RefreshPerSecond =
        new PropertyChangedEventArgs("RefreshPerSecond");

    internal static readonly PropertyChangedEventArgs RgbLeds =
        new PropertyChangedEventArgs("RgbLeds");

    internal static readonly PropertyChangedEventArgs RGBLedsCount =
        new PropertyChangedEventArgs("RGBLedsCount");

    internal static readonly PropertyChangedEventArgs RotaryEncodersCount =
        new PropertyChangedEventArgs("RotaryEncodersCount");

    /// <summary>
    /// The upper-case string matches TachCalibrationPoint.RPM. The controller's Rpm property
    /// differs in case, so this string would not match it.
    /// </summary>
    internal static readonly PropertyChangedEventArgs RPM = 
        new PropertyChangedEventArgs("RPM");

    internal static readonly PropertyChangedEventArgs SentDatagramsCount =
        new PropertyChangedEventArgs("SentDatagramsCount");

    internal static readonly PropertyChangedEventArgs SimpleModuleCount =
        new PropertyChangedEventArgs("SimpleModuleCount");

    internal static readonly PropertyChangedEventArgs speedLevel =
        new PropertyChangedEventArgs("speedLevel");

    internal static readonly PropertyChangedEventArgs TM1638ModulesCount =
        new PropertyChangedEventArgs("TM1638ModulesCount");

    internal static readonly PropertyChangedEventArgs UniqueId =
        new PropertyChangedEventArgs("UniqueId");
}
