/*
 * Describes a recorded replay: its start and end times, car model, track name and free-text
 * description. Each setter notifies listeners only on a real change. Duration is computed from the
 * two times on each read, not stored.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameReaderCommon
{
    public class ReplayMetadata : INotifyPropertyChanged
    {
        DateTime startDate;
        DateTime endDate;
        string carModel, trackName, description;

        /// <summary>
        /// Changing either time also announces Duration, because it is derived from both. Duration
        /// is raised before the time's own name.
        /// </summary>
        public DateTime StartDate { get => startDate; set { if (DateTime.Equals(startDate, value)) return; startDate = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Duration))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(StartDate))); } }
        public DateTime EndDate { get => endDate; set { if (DateTime.Equals(endDate, value)) return; endDate = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Duration))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(EndDate))); } }

        /// <summary>
        /// Kept out of JSON because it can be rebuilt from StartDate and EndDate. It is rounded to
        /// whole seconds: 10:00:00 to 10:01:29.6 is 89.6 s, which becomes 90 s. It is negative when
        /// EndDate precedes StartDate.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Duration => TimeSpan.FromSeconds(Math.Round((EndDate - StartDate).TotalSeconds));

        public string CarModel { get => carModel; set { if (string.Equals(carModel, value, StringComparison.Ordinal)) return; carModel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(CarModel))); } }
        public string TrackName { get => trackName; set { if (string.Equals(trackName, value, StringComparison.Ordinal)) return; trackName = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(TrackName))); } }
        public string Description { get => description; set { if (string.Equals(description, value, StringComparison.Ordinal)) return; description = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description))); } }

        #region INotifyPropertyChanged implementation
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy keeps the invocation from seeing a handler that was removed after the
            // null check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, eventArgs);
        }
        #endregion
    }
}
