/*
 * Holds launcher settings and raises PropertyChanged for bound views whenever a value really
 * changes. SteamLauncherMode is the stored choice, and UseDefault and UseCustom are boolean views
 * of it for radio buttons. Writing true to one of them switches the mode, and writing false leaves
 * the mode alone. The string setters compare ordinally and skip equal values, so redundant writes
 * raise no event. LaunchOptions is kept out of JSON and can only be assigned inside this assembly.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GameReaderCommon.Launcher.Default
{
    public class DefaultLauncherSettings : INotifyPropertyChanged
    {
        private DefaultLauncherMode _steamLauncherMode;
        private String _customPath;
        private String _customArguments;
        private String _selectedSteamStartupOption;
        private RadioButtonListAdapter<KeyValuePair<String, SteamStartupOption>> _launchOptions;


        public DefaultLauncherMode SteamLauncherMode
        {
            get { return _steamLauncherMode; }
            set
            {
                if (_steamLauncherMode == value)
                    return;

                _steamLauncherMode = value;
                // Both boolean views read the mode, so a mode change must announce them too;
                // without this a control bound to the old option would stay checked.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseDefault)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseCustom)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SteamLauncherMode)));
            }
        }
        public bool UseDefault
        {
            get { return SteamLauncherMode == DefaultLauncherMode.Default; }
            set
            {
                // Early exit when the view already matches; for example, UseDefault = true while
                // the mode is Default changes nothing and raises nothing.
                if (UseDefault == value)
                    return;

                // Writing false changes no mode; the event below still fires, so a bound control
                // that tried to clear itself rereads the value, which is still true.
                if (value)
                    SteamLauncherMode = DefaultLauncherMode.Default;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseDefault)));
            }
        }

        public bool UseCustom
        {
            get { return SteamLauncherMode == DefaultLauncherMode.Custom; }
            set
            {
                if (UseCustom == value)
                    return;

                if (value)
                    SteamLauncherMode = DefaultLauncherMode.Custom;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseCustom)));
            }
        }

        public String CustomPath
        {
            get { return _customPath; }
            set
            {
                // Ordinal comparison treats a case difference as a change and two nulls as equal,
                // so assigning null over null raises nothing.
                if (string.Equals(_customPath, value, StringComparison.Ordinal))
                    return;

                _customPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomPath)));
            }
        }

        public String CustomArguments
        {
            get { return _customArguments; }
            set
            {
                if (string.Equals(_customArguments, value, StringComparison.Ordinal))
                    return;

                _customArguments = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomArguments)));
            }
        }

        public String SelectedSteamStartupOption
        {
            get { return _selectedSteamStartupOption; }
            set
            {
                if (string.Equals(_selectedSteamStartupOption, value, StringComparison.Ordinal))
                    return;

                _selectedSteamStartupOption = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSteamStartupOption)));
            }
        }

        [JsonIgnore]
        public RadioButtonListAdapter<KeyValuePair<String, SteamStartupOption>> LaunchOptions
        {
            get { return _launchOptions; }
            internal set
            {
                // The static object.Equals returns true for the same reference or for two nulls,
                // and otherwise defers to the adapter's own Equals.
                if (Equals(_launchOptions, value))
                    return;

                _launchOptions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LaunchOptions)));
            }
        }

        /// <summary>
        /// Keeps subscribed handlers out of runtime binary serialization of the event's backing
        /// field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }

}
