/*
 * Car performance figures (power, torque, weight, top speed, acceleration, power-to-weight ratio),
 * all stored as unparsed strings. Each setter skips ordinal-equal values and otherwise stores the
 * value and raises PropertyChanged with the property's name, the same notification pattern used by
 * Skin.
 */
using System;
using System.ComponentModel;

namespace ACSharedMemory.Models.Car
{
    public class Specs : INotifyPropertyChanged
    {
        /// <summary>
        /// Values stay as text, so units or formatting in the source, such as "450bhp", are kept as
        /// given.
        /// </summary>
        private string _bhp, _torque, _weight, _topspeed, _acceleration, _pwratio;

        public string bhp
        {
            set
            {
                // A value that differs only in case or spacing, like "300" versus "300 ", counts
                // as a change and raises the event.
                if (string.Equals(_bhp, value, StringComparison.Ordinal)) return;
                _bhp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(bhp)));
            }
            get => _bhp;
        }

        public string torque
        {
            set
            {
                if (string.Equals(_torque, value, StringComparison.Ordinal)) return;
                _torque = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(torque)));
            }
            get => _torque;
        }

        public string weight
        {
            set
            {
                if (string.Equals(_weight, value, StringComparison.Ordinal)) return;
                _weight = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(weight)));
            }
            get => _weight;
        }

        public string topspeed
        {
            set
            {
                if (string.Equals(_topspeed, value, StringComparison.Ordinal)) return;
                _topspeed = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(topspeed)));
            }
            get => _topspeed;
        }

        public string acceleration
        {
            set
            {
                if (string.Equals(_acceleration, value, StringComparison.Ordinal)) return;
                _acceleration = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(acceleration)));
            }
            get => _acceleration;
        }

        public string pwratio
        {
            set
            {
                if (string.Equals(_pwratio, value, StringComparison.Ordinal)) return;
                _pwratio = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(pwratio)));
            }
            get => _pwratio;
        }

        /// <summary>
        /// Keeps subscribed handlers out of serialization by formatters that honor NonSerialized on
        /// the backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so a subclass can raise notifications for properties it adds.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
