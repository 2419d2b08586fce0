/*
 * Holds one car's settings as bindable properties. Each setter stores a value only when it differs
 * from the current one, then raises PropertyChanged with that property's name, so listeners hear
 * only real changes. Several values are paired with a bool flag, such as MaxRpm with
 * OverrideMaxRpm and Redline with OverrideRedline. This class only stores each pair side by side
 * and never reads one to decide the other. CompareTo orders instances by CarModel.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GameReaderCommon
{
    public class CarSettings : IComparable, INotifyPropertyChanged
    {
        string carModel;
        double minimumDisplayedRPM;
        bool overrideMinimumDisplayedRPM;
        double maxRpm;
        bool overrideMaxRpm;
        double maxFuel;
        double maxGears;
        bool overrideMaxFuel;
        double forcedMaxRpm;
        bool useForcedMaxRpm;
        double redline;
        double gameRedline;
        bool overrideRedline;
        bool isActive;

        /// <summary>
        /// Ordinal comparison means a change in letter case alone counts as a change and is
        /// announced. Setting null over null is treated as equal and stays silent.
        /// </summary>
        public string CarModel { get => carModel; set { if (string.Equals(carModel, value, StringComparison.Ordinal)) return; carModel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(CarModel))); } }

        /// <summary>
        /// Doubles are compared with ==, so assigning the same number raises nothing. NaN never
        /// equals itself, so assigning NaN raises PropertyChanged on every assignment.
        /// </summary>
        public double MinimumDisplayedRPM { get => minimumDisplayedRPM; set { if (minimumDisplayedRPM == value) return; minimumDisplayedRPM = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinimumDisplayedRPM))); } }
        public bool OverrideMinimumDisplayedRPM { get => overrideMinimumDisplayedRPM; set { if (overrideMinimumDisplayedRPM == value) return; overrideMinimumDisplayedRPM = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideMinimumDisplayedRPM))); } }
        public double MaxRpm { get => maxRpm; set { if (maxRpm == value) return; maxRpm = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxRpm))); } }
        public bool OverrideMaxRpm { get => overrideMaxRpm; set { if (overrideMaxRpm == value) return; overrideMaxRpm = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideMaxRpm))); } }
        public double MaxFuel { get => maxFuel; set { if (maxFuel == value) return; maxFuel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxFuel))); } }
        public double MaxGears { get => maxGears; set { if (maxGears == value) return; maxGears = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxGears))); } }
        public bool OverrideMaxFuel { get => overrideMaxFuel; set { if (overrideMaxFuel == value) return; overrideMaxFuel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideMaxFuel))); } }
        public double ForcedMaxRpm { get => forcedMaxRpm; set { if (forcedMaxRpm == value) return; forcedMaxRpm = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ForcedMaxRpm))); } }
        public bool UseForcedMaxRpm { get => useForcedMaxRpm; set { if (useForcedMaxRpm == value) return; useForcedMaxRpm = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseForcedMaxRpm))); } }
        public double Redline { get => redline; set { if (redline == value) return; redline = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Redline))); } }
        public double GameRedline { get => gameRedline; set { if (gameRedline == value) return; gameRedline = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(GameRedline))); } }
        public bool OverrideRedline { get => overrideRedline; set { if (overrideRedline == value) return; overrideRedline = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideRedline))); } }
        public bool IsActive { get => isActive; set { if (isActive == value) return; isActive = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive))); } }

        /// <summary>
        /// Sorts by CarModel using the culture-aware string.CompareTo. The CarModel of this
        /// instance must be non-null for the call to work.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null argument or a non-CarSettings argument becomes a null model name.
            // string.CompareTo ranks null below any string, so this instance sorts after it.
            return (CarModel.CompareTo((obj as CarSettings)?.CarModel));
        }

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Applies NonSerialized to the event's backing field, so binary serialization does not try
        /// to store the subscribers.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, eventArgs);
        }
        #endregion
    }
}
