/*
 * A car skin's display data, held as strings: name, preview image, skin name, driver, country,
 * team and number. Every setter follows one pattern: compare with ordinal equality, return on a
 * match, otherwise store the value and raise PropertyChanged with that property's name. Bindings
 * and other listeners therefore get one notification per real change and none for a repeated
 * assignment.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ACSharedMemory.Models.Car
{
    public class Skin : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the seven properties; all start as null until assigned.
        /// </summary>
        private string _name, _previewImage, _skinname, _drivername, _country, _team, _number;

        public string Name
        {
            set
            {
                // Ordinal comparison is case-sensitive: "Red" to "red" raises the event, "Red" to
                // "Red" does not, and null to null does not either.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                // The event is raised only after the field is stored, so a handler that reads Name
                // sees the new value.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
            get => _name;
        }

        public string PreviewImage
        {
            set
            {
                if (string.Equals(_previewImage, value, StringComparison.Ordinal)) return;
                _previewImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewImage)));
            }
            get => _previewImage;
        }

        public string skinname
        {
            set
            {
                if (string.Equals(_skinname, value, StringComparison.Ordinal)) return;
                _skinname = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(skinname)));
            }
            get => _skinname;
        }

        public string drivername
        {
            set
            {
                if (string.Equals(_drivername, value, StringComparison.Ordinal)) return;
                _drivername = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(drivername)));
            }
            get => _drivername;
        }

        public string country
        {
            set
            {
                if (string.Equals(_country, value, StringComparison.Ordinal)) return;
                _country = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(country)));
            }
            get => _country;
        }

        public string team
        {
            set
            {
                if (string.Equals(_team, value, StringComparison.Ordinal)) return;
                _team = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(team)));
            }
            get => _team;
        }

        public string number
        {
            set
            {
                if (string.Equals(_number, value, StringComparison.Ordinal)) return;
                _number = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(number)));
            }
            get => _number;
        }


        /// <summary>
        /// The attribute applies to the event's backing field, so the subscriber list is left out
        /// of serialization by formatters that honor NonSerialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes a change with no subscribers a no-op rather than an
        /// error.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
