/*
 * A calibration pair of RPM and Delta that notifies listeners through INotifyPropertyChanged,
 * reusing the shared ChangeArgs instances. Setters raise PropertyChanged only when the value
 * actually changes. The subscriber list is updated with a compare-and-swap loop instead of a lock.
 */
#region

using System;
using System.ComponentModel;
using System.Threading;

#endregion

namespace SerialDash
{
    public class TachCalibrationPoint : INotifyPropertyChanged
    {
        private int _delta;
        private int _rpm;

        public int Delta
        {
            get { return _delta; }
            set
            {
                // Skipping equal values stops repeated assignments of the same number from raising
                // events.
                if (_delta == value)
                    return;
                _delta = value;
                OnPropertyChanged(ChangeArgs.Delta);
            }
        }

        public int RPM
        {
            get { return _rpm; }
            set
            {
                if (_rpm == value)
                    return;
                _rpm = value;
                OnPropertyChanged(ChangeArgs.RPM);
            }
        }



        /// <summary>
        /// Serializers that honour this attribute leave the subscribers out.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Combine builds a new delegate, and CompareExchange stores it only if the field
                // still holds comparand. Otherwise the loop retries with the newer value, so
                // concurrent adds are not lost.
                PropertyChangedEventHandler propertyChanged = _PropertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = propertyChanged;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    propertyChanged = Interlocked.CompareExchange(ref _PropertyChanged, updated, comparand);
                }
                while ((object)propertyChanged != comparand);
            }
            remove
            {
                PropertyChangedEventHandler propertyChanged = _PropertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = propertyChanged;
                    // Removing a handler that was never added leaves the list unchanged, and
                    // removing the last one yields null.
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    propertyChanged = Interlocked.CompareExchange(ref _PropertyChanged, updated, comparand);
                }
                while ((object)propertyChanged != comparand);
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Reading into a local first means a concurrent removal after the null check cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler propertyChanged = _PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
