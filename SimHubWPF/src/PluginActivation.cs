/*
 * Holds one plugin's activation record, stored as JSON except its runtime Type. Allowed combines
 * certification with the non-certified override; IsDirty compares IsEnabled with the snapshot
 * CleanDirty takes.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHubWPF {
    public class PluginActivation : INotifyPropertyChanged {

        public bool AllowNonCertified { get; set; }
        /// <summary>
        /// Non-certified plugins pass only when AllowNonCertified is true.
        /// </summary>
        public bool Allowed => AllowNonCertified || IsCertified;

        public string Name { get; set; }

        public string ClassName { get; set; }

        [JsonIgnore]
        public Type Type { get; set; }

        public string Author { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// OldValue starts false, so an enabled plugin reads dirty until CleanDirty runs.
        /// </summary>
        public bool IsDirty => OldValue != IsEnabled;

        public void CleanDirty() {
            OldValue = IsEnabled; }

        bool OldValue { get; set; }

        public bool IsCertified { get; set; }

        public string Description { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs); }

    }

}
