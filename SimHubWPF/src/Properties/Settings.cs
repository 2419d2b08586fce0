/*
 * Holds the application's per-user preferences as typed properties over the
 * ApplicationSettingsBase store, reached through one shared static instance, Settings.Default.
 * Each property is a thin wrapper: its getter reads the named entry from the base class indexer
 * and casts it, and its setter writes the entry back. The attributes mark each entry as
 * user-scoped and give the text default used until a stored value exists. The base class loads
 * values lazily on first read, converting default text to the property type. It keeps writes in
 * memory until Save is called, which persists them to the per-user configuration file. No property
 * here validates or clamps its value.
 */
namespace SimHubWPF.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once during type initialization and passed through Synchronized, which returns a
        /// wrapper that serializes access to the store, so reads and writes from different threads
        /// do not interleave. Every caller of Default shares this one object and its unsaved
        /// changes.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Exposes the shared instance. Code that constructs its own Settings would hold separate,
        /// unsynchronized values, so unsaved changes made on one object are not seen by the other.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// UserScopedSetting makes the value per-user and writable at run time. DefaultSettingValue
        /// supplies the text the base class converts to the property type when no saved value
        /// exists; for a string property that text is used as is.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public string AccentName {
            get {
                // The key must match the property name exactly, because the base class registers
                // each setting under the name of the property it describes. A mismatched key
                // throws SettingsPropertyNotFoundException on the first access.
                return ((string)(this["AccentName"]));
            }
            set {
                // Assigning through the indexer stores the value and raises SettingChanging and
                // then PropertyChanged through the base class, so bound views update at once. A
                // handler of SettingChanging can cancel the write. The change lasts only for this
                // run unless Save is called later.
                this["AccentName"] = value;
            }
        }
        
        /// <summary>
        /// Boolean defaults are the text False or True, parsed into bool by the base class when the
        /// first read finds no saved value. The getter's cast then unboxes that bool.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedLogging {
            get {
                return ((bool)(this["AdvancedLogging"]));
            }
            set {
                this["AdvancedLogging"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowNonCertified {
            get {
                return ((bool)(this["AllowNonCertified"]));
            }
            set {
                this["AllowNonCertified"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BaseLight")]
        public string AppThemeName {
            get {
                return ((string)(this["AppThemeName"]));
            }
            set {
                this["AppThemeName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoDetectGame {
            get {
                return ((bool)(this["AutoDetectGame"]));
            }
            set {
                this["AutoDetectGame"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CloseInTray {
            get {
                return ((bool)(this["CloseInTray"]));
            }
            set {
                this["CloseInTray"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Developper {
            get {
                return ((bool)(this["Developper"]));
            }
            set {
                this["Developper"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DiscardAdminAlert {
            get {
                return ((bool)(this["DiscardAdminAlert"]));
            }
            set {
                this["DiscardAdminAlert"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableReplayVideo {
            get {
                return ((bool)(this["EnableReplayVideo"]));
            }
            set {
                this["EnableReplayVideo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableWebPluginSync {
            get {
                return ((bool)(this["EnableWebPluginSync"]));
            }
            set {
                this["EnableWebPluginSync"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideCarSettings {
            get {
                return ((bool)(this["HideCarSettings"]));
            }
            set {
                this["HideCarSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HigherPriority {
            get {
                return ((bool)(this["HigherPriority"]));
            }
            set {
                this["HigherPriority"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastGame {
            get {
                return ((string)(this["LastGame"]));
            }
            set {
                this["LastGame"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastTabShown {
            get {
                return ((string)(this["LastTabShown"]));
            }
            set {
                this["LastTabShown"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LeaderBoardGapMode {
            get {
                return ((int)(this["LeaderBoardGapMode"]));
            }
            set {
                this["LeaderBoardGapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License {
            get {
                return ((string)(this["License"]));
            }
            set {
                this["License"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LocalFuelUnit {
            get {
                return ((int)(this["LocalFuelUnit"]));
            }
            set {
                this["LocalFuelUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LocalPressureUnit {
            get {
                return ((int)(this["LocalPressureUnit"]));
            }
            set {
                this["LocalPressureUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LocalTemperatureUnit {
            get {
                return ((int)(this["LocalTemperatureUnit"]));
            }
            set {
                this["LocalTemperatureUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeInTray {
            get {
                return ((bool)(this["MinimizeInTray"]));
            }
            set {
                this["MinimizeInTray"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PaneOpened {
            get {
                return ((bool)(this["PaneOpened"]));
            }
            set {
                this["PaneOpened"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReplayPath {
            get {
                return ((string)(this["ReplayPath"]));
            }
            set {
                this["ReplayPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int ReplayVideoFPS {
            get {
                return ((int)(this["ReplayVideoFPS"]));
            }
            set {
                this["ReplayVideoFPS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RunAsAdmin {
            get {
                return ((bool)(this["RunAsAdmin"]));
            }
            set {
                this["RunAsAdmin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowRefreshRate {
            get {
                return ((bool)(this["ShowRefreshRate"]));
            }
            set {
                this["ShowRefreshRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8888")]
        public int SimHubWebPort {
            get {
                return ((int)(this["SimHubWebPort"]));
            }
            set {
                this["SimHubWebPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int SoundVolume {
            get {
                return ((int)(this["SoundVolume"]));
            }
            set {
                this["SoundVolume"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartMinimized {
            get {
                return ((bool)(this["StartMinimized"]));
            }
            set {
                this["StartMinimized"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StartMode {
            get {
                return ((int)(this["StartMode"]));
            }
            set {
                this["StartMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StartupPlugin {
            get {
                return ((string)(this["StartupPlugin"]));
            }
            set {
                this["StartupPlugin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int UIScale {
            get {
                return ((int)(this["UIScale"]));
            }
            set {
                this["UIScale"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseATBestWhenNoSessionBest {
            get {
                return ((bool)(this["UseATBestWhenNoSessionBest"]));
            }
            set {
                this["UseATBestWhenNoSessionBest"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseCurrentGameBanner {
            get {
                return ((bool)(this["UseCurrentGameBanner"]));
            }
            set {
                this["UseCurrentGameBanner"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCustomReplayPath {
            get {
                return ((bool)(this["UseCustomReplayPath"]));
            }
            set {
                this["UseCustomReplayPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMphAsLocal {
            get {
                return ((bool)(this["UseMphAsLocal"]));
            }
            set {
                this["UseMphAsLocal"] = value;
            }
        }
    }
}
