/*
 * Keeps the application's theme and accent selection in step with the MahApps ThemeManager and the
 * saved user settings. The constructor lists the available theme and accent names, restores the
 * saved choice and applies it, and only then subscribes to its own PropertyChanged, so the initial
 * load does not save. After that, every real change to CurrentTheme or CurrentAccent reapplies the
 * style and saves both names.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MahApps.Metro;
using SimHubWPF.Properties;

namespace SimHubWPF
{
    public class ThemeModel : INotifyPropertyChanged
    {
        private ObservableCollection<string> themes;
        private ObservableCollection<string> accents;
        private string currentAccent;
        private string currentTheme;

        public ThemeModel()
        {
            this.Themes = new ObservableCollection<string>(ThemeManager.AppThemes.Select(i => i.Name));
            this.Accents = new ObservableCollection<string>(ThemeManager.Accents.Select(i => i.Name));

            // Assigned before the handler is attached, so restoring these values does not trigger
            // Save.
            this.CurrentTheme = Settings.Default.AppThemeName;
            this.CurrentAccent = Settings.Default.AccentName;

            this.ApplyTheme();

            this.PropertyChanged += ThemeModel_PropertyChanged;
        }

        private void ThemeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to Themes or Accents are ignored here; only the two selections apply and
            // save.
            if (e.PropertyName == nameof(CurrentAccent) || e.PropertyName == nameof(CurrentTheme))
            {
                this.ApplyTheme();
                this.Save();
            }
        }

        private void ApplyTheme()
        {
            // Null names are looked up as empty strings.
            var theme = ThemeManager.GetAppTheme(CurrentTheme ?? "");
            var accent = ThemeManager.GetAccent(CurrentAccent ?? "");

            // The style changes only when both names resolve; an unknown name leaves the current
            // style, though the handler still saves it.
            if (accent != null && theme != null)
            {
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, accent, theme);
            }
        }

        public ObservableCollection<string> Themes
        {
            get => this.themes;
            set
            {
                // ObservableCollection uses reference equality, so only a different instance
                // raises the event.
                if (Equals(this.themes, value))
                {
                    return;
                }

                this.themes = value;
                this.NotifyOfPropertyChange(new PropertyChangedEventArgs(nameof(this.Themes)));
            }
        }

        public ObservableCollection<string> Accents
        {
            get => this.accents;
            set
            {
                if (Equals(this.accents, value))
                {
                    return;
                }

                this.accents = value;
                this.NotifyOfPropertyChange(new PropertyChangedEventArgs(nameof(this.Accents)));
            }
        }

        public string CurrentAccent
        {
            get => this.currentAccent;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and
                // notifies.
                if (string.Equals(this.currentAccent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.currentAccent = value;
                this.NotifyOfPropertyChange(new PropertyChangedEventArgs(nameof(this.CurrentAccent)));
            }
        }

        public string CurrentTheme
        {
            get => this.currentTheme;
            set
            {
                if (string.Equals(this.currentTheme, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.currentTheme = value;
                this.NotifyOfPropertyChange(new PropertyChangedEventArgs(nameof(this.CurrentTheme)));
            }
        }

        public void Save()
        {
            // Both names are written together even when only one changed.
            Settings.Default.AccentName = this.CurrentAccent;
            Settings.Default.AppThemeName = this.CurrentTheme;
            Settings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

    }
}
