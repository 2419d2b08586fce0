/*
 * Holds what a scanned device reported and raises PropertyChanged only when a property's value
 * really changes. Every setter goes through Set, which compares with the type's default equality
 * comparer. For MCUSignature and ExpandedFeatures that is a reference comparison, so assigning an
 * equal but new array or list still notifies, while editing the list in place does not. The
 * single-letter checks read Features, and the name check reads ExpandedFeatures.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SerialDash
{
    /// <summary>
    /// What a device told the scanner about itself: model letter, feature letters and expanded
    /// feature names, counts of each kind of output and input, name and unique id.
    /// </summary>
    public class DeviceDetails : INotifyPropertyChanged
    {
        private char connectedModel;
        private string portName, features = "", deviceName, uniqueId, motorsBoard;
        private int rgbLedsCount, tm1638ModulesCount, simpleModuleCount, glcdCount, oledCount, motorsCount, additionalButtonsCount, rotaryEncodersCount;
        /// <summary>
        /// InUse is set by the controller that takes the device, so no other controller accepts it.
        /// </summary>
        private bool isLeonardo, inUse;
        private byte[] mcuSignature;
        /// <summary>
        /// Starts empty, so ContainsFeature(string) works before the device has listed any names.
        /// </summary>
        private List<string> expandedFeatures = new List<string>();

        public char ConnectedModel { get => connectedModel; set => Set(ref connectedModel, value, ChangeArgs.ConnectedModel); }
        public string PortName { get => portName; set => Set(ref portName, value, ChangeArgs.PortName); }
        /// <summary>
        /// Null is stored as "", so ContainsFeature's IndexOf always has a string to search.
        /// </summary>
        public string Features { get => features; set => Set(ref features, value ?? "", ChangeArgs.Features); }
        public string DeviceName { get => deviceName; set => Set(ref deviceName, value, ChangeArgs.DeviceName); }
        public string UniqueId { get => uniqueId; set => Set(ref uniqueId, value, ChangeArgs.UniqueId); }
        public string MotorsBoard { get => motorsBoard; set => Set(ref motorsBoard, value, ChangeArgs.MotorsBoard); }
        public int RGBLedsCount { get => rgbLedsCount; set => Set(ref rgbLedsCount, value, ChangeArgs.RGBLedsCount); }
        public int TM1638ModulesCount { get => tm1638ModulesCount; set => Set(ref tm1638ModulesCount, value, ChangeArgs.TM1638ModulesCount); }
        public int SimpleModuleCount { get => simpleModuleCount; set => Set(ref simpleModuleCount, value, ChangeArgs.SimpleModuleCount); }
        public int GLCDCount { get => glcdCount; set => Set(ref glcdCount, value, ChangeArgs.GLCDCount); }
        public int OLEDCount { get => oledCount; set => Set(ref oledCount, value, ChangeArgs.OLEDCount); }
        public int MotorsCount { get => motorsCount; set => Set(ref motorsCount, value, ChangeArgs.MotorsCount); }
        public int AdditionalButtonsCount { get => additionalButtonsCount; set => Set(ref additionalButtonsCount, value, ChangeArgs.AdditionalButtonsCount); }
        public int RotaryEncodersCount { get => rotaryEncodersCount; set => Set(ref rotaryEncodersCount, value, ChangeArgs.RotaryEncodersCount); }
        public bool IsLeonardo { get => isLeonardo; set => Set(ref isLeonardo, value, ChangeArgs.IsLeonardo); }
        public bool InUse { get => inUse; set => Set(ref inUse, value, ChangeArgs.InUse); }
        public byte[] MCUSignature { get => mcuSignature; set => Set(ref mcuSignature, value, ChangeArgs.MCUSignature); }
        public List<string> ExpandedFeatures { get => expandedFeatures; set => Set(ref expandedFeatures, value, ChangeArgs.ExpandedFeatures); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A feature is one character of Features; for example, the byte 0x41 matches an 'A'
        /// anywhere in the string.
        /// </summary>
        public bool ContainsFeature(byte feature) => Features.IndexOf((char)feature) >= 0;

        /// <summary>
        /// Goes through the byte overload, so both letter checks compare the same single character.
        /// </summary>
        public bool ContainsFeature(char feature) => ContainsFeature((byte)feature);

        /// <summary>
        /// An expanded feature name, as the device lists it.
        /// </summary>
        public bool ContainsFeature(string feature) => ExpandedFeatures.Contains(feature);

        /// <summary>
        /// Each property passes its own event args; an unchanged value returns before the field is
        /// written or the event is raised.
        /// </summary>
        private void Set<T>(ref T field, T value, PropertyChangedEventArgs args)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, args);
        }
    }
}
