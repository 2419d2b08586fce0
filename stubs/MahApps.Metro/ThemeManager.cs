// Replaces MahApps.Metro 1.x's ThemeManager: the app themes (BlackBrush, WhiteBrush) and accents
// (AccentColorBrush) in Styles/Accents, merged into the application's resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
        ResourceDictionary resources;
        public AppTheme(string name, Uri source) { Name = name; Source = source; }
        public string Name { get; }
        public Uri Source { get; }
        public ResourceDictionary Resources => resources ?? (resources = new ResourceDictionary { Source = Source });
    }

    public class Accent : AppTheme
    {
        public Accent(string name, Uri source) : base(name, source) { }
    }

    public static class ThemeManager
    {
        const string Folder = "pack://application:,,,/MahApps.Metro;component/Styles/Accents/";

        public static IEnumerable<AppTheme> AppThemes { get; } = new[] { "BaseLight", "BaseDark" }.Select(n => new AppTheme(n, new Uri(Folder + n + ".xaml"))).ToList();
        /// <summary>
        /// Only four accents are listed here, so GetAccent gives null for any other name, whereas
        /// MahApps 1.x ships many more accents, such as Purple or Teal.
        /// </summary>
        public static IEnumerable<Accent> Accents { get; } = new[] { "Blue", "Green", "Orange", "Red" }.Select(n => new Accent(n, new Uri(Folder + n + ".xaml"))).ToList();

        public static AppTheme GetAppTheme(string name) => AppThemes.FirstOrDefault(t => t.Name == name);
        public static Accent GetAccent(string name) => Accents.FirstOrDefault(a => a.Name == name);

        public static void ChangeAppStyle(Application app, Accent accent, AppTheme theme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (var old in merged.Where(d => d.Source != null && d.Source.OriginalString.Contains("MahApps.Metro;component/Styles/Accents/")).ToList())
                merged.Remove(old);
            merged.Add(theme.Resources);
            merged.Add(accent.Resources);
        }
    }
}
