using System;
using System.ComponentModel;

namespace SerialDash.Api
{
    /// <summary>
    /// What the scanner is doing on one port; raised once through ComportScanner.ScanSarted, then
    /// changed in place.
    /// </summary>
    public class ScanStatus : INotifyPropertyChanged
    {
        public string PortName { get; set; }

        public string Status { get; private set; }

        public DateTime Time { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetStatus(string status)
        {
            Status = status;
            Time = DateTime.Now;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Time)));
        }
    }
}
