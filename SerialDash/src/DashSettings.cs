/*
 * Holds the settings of one dash device and raises PropertyChanged whenever a value actually
 * changes. Each setter compares the new value with the stored one, returns early when they are
 * equal, and otherwise stores it and raises the event. The event args come from ChangeArgs rather
 * than being created on each change. Controller, ConnectedDevice and MapDecription are marked
 * JsonIgnore, so JSON serialization leaves them out, and only code in the same assembly can set
 * Controller.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SerialDash
{
    public class DashSettings : INotifyPropertyChanged
    {
        private string _deviceName;
        private string _deviceUniqueId;
        private int _displayModules;
        private bool _readButtons;
        private bool _disable;
        private int _RgbLeds;
        private int _Motors;
        private int _speedLevel;
        private SerialDashController _Controller;
        private DeviceDetails _ConnectedDevice;
        private string _MapDescription;

        public string deviceName
        {
            get => _deviceName;
            set
            {
                // The comparison is ordinal and null-tolerant, so setting null over null raises
                // nothing. A change that differs only in letter case still raises the event.
                if (string.Equals(_deviceName, value, StringComparison.Ordinal)) return;
                _deviceName = value;
                RaisePropertyChanged(ChangeArgs.deviceName);
            }
        }

        public string deviceUniqueId
        {
            get => _deviceUniqueId;
            set
            {
                if (string.Equals(_deviceUniqueId, value, StringComparison.Ordinal)) return;
                _deviceUniqueId = value;
                RaisePropertyChanged(ChangeArgs.deviceUniqueId);
            }
        }

        public int displayModules
        {
            get => _displayModules;
            set
            {
                if (_displayModules == value) return;
                _displayModules = value;
                RaisePropertyChanged(ChangeArgs.displayModules);
            }
        }
        
        public bool readButtons
        {
            get => _readButtons;
            set
            {
                if (_readButtons == value) return;
                _readButtons = value;
                RaisePropertyChanged(ChangeArgs.readButtons);
            }
        }

        public bool disabled
        {
            get => _disable;
            set
            {
                if (_disable == value) return;
                _disable = value;
                RaisePropertyChanged(ChangeArgs.disabled);
            }
        }

        public int RgbLeds
        {
            get => _RgbLeds;
            set
            {
                if (_RgbLeds == value) return;
                _RgbLeds = value;
                RaisePropertyChanged(ChangeArgs.RgbLeds);
            }
        }

        public int Motors
        {
            get => _Motors;
            set
            {
                if (_Motors == value) return;
                _Motors = value;
                RaisePropertyChanged(ChangeArgs.Motors);
            }
        }

        public int speedLevel
        {
            get => _speedLevel;
            set
            {
                if (_speedLevel == value) return;
                _speedLevel = value;
                RaisePropertyChanged(ChangeArgs.speedLevel);
            }
        }

        [JsonIgnore]
        public SerialDashController Controller
        {
            get => _Controller;
            internal set
            {
                // The static Equals handles a null on either side, so clearing the controller or
                // setting it for the first time both compare without throwing.
                if (Equals(_Controller, value)) return;
                _Controller = value;
                RaisePropertyChanged(ChangeArgs.Controller); 
            }
        }

        [JsonIgnore]
        public DeviceDetails ConnectedDevice
        {
            get => _ConnectedDevice;
            set
            {
                if (Equals(_ConnectedDevice, value)) return;
                _ConnectedDevice = value;
                RaisePropertyChanged(ChangeArgs.ConnectedDevice);
            }
        }


        [JsonIgnore]
        public string MapDecription
        {
            get => _MapDescription;
            set
            {
                if (string.Equals(_MapDescription, value, StringComparison.Ordinal)) return;
                _MapDescription = value;
                RaisePropertyChanged(ChangeArgs.MapDecription);
            }
        }

        /// <summary>
        /// Keeps event subscribers out of binary serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
