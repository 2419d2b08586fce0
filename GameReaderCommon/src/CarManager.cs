/*
 * Keeps one game's per-car settings, loads them from and saves them to a JSON file, and marks
 * which car is in use. Load replaces the car list and the alert settings with those read from the
 * file, or with defaults when the reader gives null. SelectCar finds a car by its model string, or
 * adds one, and makes it current. The CurrentCar setter clears IsActive on the previous car and
 * sets it on the new one. Save writes only after Load has set a file name, and only when at least
 * one car is known.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WoteverCommon;

namespace GameReaderCommon
{
    /// <summary>
    /// The per-car settings of one game, kept in a JSON file, with the car currently driven and the
    /// low fuel alert settings.
    /// </summary>
    public class CarManager : INotifyPropertyChanged
    {
        CarSettings currentCar;

        public ObservableCollection<CarSettings> Cars { get; private set; } = new ObservableCollection<CarSettings>();

        public CarSettings CurrentCar
        {
            get => currentCar;
            private set
            {
                // An unchanged value returns early, so IsActive and the change notification do not
                // fire each time the same car is selected again.
                if (currentCar == value) return;
                if (currentCar != null) currentCar.IsActive = false;
                currentCar = value;
                if (currentCar != null) currentCar.IsActive = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCar)));
            }
        }

        public bool FuelAlertEnabled { get; set; } = true;

        public double FuelAlertLaps { get; set; } = 2;

        public string FileName { get; private set; }

        public void Load(string fileName)
        {
            FileName = fileName;
            // Cleared first so the car active in the old list is deactivated before that list is
            // replaced.
            CurrentCar = null;
            var saved = fileName.FromJsonFile<CarManager>() ?? new CarManager();
            Cars = saved.Cars; FuelAlertEnabled = saved.FuelAlertEnabled; FuelAlertLaps = saved.FuelAlertLaps;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Cars)));
        }

        public void Save()
        {
            if (FileName != null && Cars.Count > 0)
                new { Cars, FuelAlertEnabled, FuelAlertLaps }.ToJsonFile(FileName);
        }

        /// <summary>
        /// Makes the settings of carModel current, adding them on first sight; null for no car.
        /// </summary>
        public CarSettings SelectCar(string carModel)
        {
            if (string.IsNullOrEmpty(carModel))
                return CurrentCar = null;
            // Cars are matched on the exact model string.
            var car = Cars.FirstOrDefault(c => c.CarModel == carModel);
            if (car == null)
                Cars.Add(car = new CarSettings { CarModel = carModel });
            return CurrentCar = car;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
