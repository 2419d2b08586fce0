/*
 * Holds the latest telemetry readings for a preview view and tells bound listeners when any one of
 * them changes. Each of the ten properties pairs a private backing field with a setter that
 * compares the new value, stores it, then calls OnPropertyChanged with the name taken from nameof,
 * so renaming a property keeps its notification in step. Setters are independent: none reads or
 * writes another field, so values can be assigned in any order.
 */
using System.ComponentModel;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// View model for the telemetry preview. Each setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    public class TelemetryPreviewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts false, so assigning false before any true raises no event.
        /// </summary>
        bool showInterface;
        public bool ShowInterface
        {
            get { return showInterface; }
            set
            {
                if (showInterface == value)
                    return;
                showInterface = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowInterface)));
            }
        }

        /// <summary>
        /// Numeric fields start at 0, so assigning 0 before any other value raises no event.
        /// </summary>
        double speed;
        public double Speed
        {
            get { return speed; }
            set
            {
                // Exact double comparison: NaN never equals itself, so assigning NaN raises the
                // event every time.
                if (speed == value)
                    return;
                speed = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Speed)));
            }
        }

        double rpms;
        public double Rpms
        {
            get { return rpms; }
            set
            {
                // Any difference counts, so 3000.0 followed by 3000.0000001 still raises an event.
                if (rpms == value)
                    return;
                rpms = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Rpms)));
            }
        }

        /// <summary>
        /// Starts null, so the first non-null gear raises an event and a first assignment of null
        /// does not.
        /// </summary>
        string gear;
        public string Gear
        {
            get { return gear; }
            set
            {
                // Ordinal string equality, so a new but equal string raises no event.
                if (gear == value)
                    return;
                gear = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Gear)));
            }
        }
        
        string lapTime;
        public string LapTime
        {
            get { return lapTime; }
            set
            {
                // Compared as text, so two lap times that format to the same string, such as
                // 1:23.4561 and 1:23.4564 both showing "1:23.456", raise no second event.
                if (lapTime == value)
                    return;
                lapTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LapTime)));
            }
        }


        double clutch;
        public double Clutch
        {
            get { return clutch; }
            set
            {
                if (clutch == value)
                    return;
                clutch = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clutch)));
            }
        }

        double brake;
        public double Brake
        {
            get { return brake; }
            set
            {
                if (brake == value)
                    return;
                brake = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Brake)));
            }
        }

        double throttle;
        public double Throttle
        {
            get { return throttle; }
            set
            {
                if (throttle == value)
                    return;
                throttle = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Throttle)));
            }
        }

        double roll;
        public double Roll
        {
            get { return roll; }
            set
            {
                if (roll == value)
                    return;
                roll = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Roll)));
            }
        }

        double pitch;
        public double Pitch
        {
            get { return pitch; }
            set
            {
                if (pitch == value)
                    return;
                pitch = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Pitch)));
            }
        }
        /// <summary>
        /// Handlers run synchronously inside the setter that changed the value, so that setter
        /// returns only after every subscriber has run.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate first so an unsubscribe between the check and the call cannot cause
        /// a null invoke.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                // The sender is always this model, and the same args object goes to every
                // subscriber.
                handler(this, eventArgs);
            }
        }
    }
}
