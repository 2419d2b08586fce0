using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelraLix
{
    /// <summary>
    /// Holds one culture's translated entries, read from its resource files, and reloads them when
    /// any of those files is written again.
    /// </summary>
    public class Language
    {
        private DateTime lastModification;
        public CultureInfo Culture { get; set; } = new CultureInfo("en");

        /// <summary>
        /// Keys are matched without regard to case, so "Title" and "TITLE" find the same entry.
        /// </summary>
        public Dictionary<string, string> Resources { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<string> SourceFiles { get; private set; }

        public Language(CultureInfo culture, List<string> sourceFiles)
        {
            Culture = culture;
            SourceFiles = sourceFiles.AsReadOnly();
            // Loading has to come before the Author lookup below, or that lookup would search an
            // empty dictionary.
            LoadFiles();

            Code = culture.Name;
            DisplayName = culture.DisplayName;
            Author = GetValue("SettingsLangageAuthor");
        }

        #region Methods

        public string Code { get; }

        /// <summary>
        /// Gets the name of the language
        /// </summary>
        /// <value>
        /// The name of the language
        /// </value>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <value>
        /// The author.
        /// </value>
        public string Author { get; }

        public bool TryGetValue(string key, out string value) => Resources.TryGetValue(key, out value);

        /// <summary>
        /// Get a value from the main localization file, return null if it does not exist
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            return !TryGetValue(key, out string value) ? null : value;
        }
        /// <summary>
        /// Throws on an empty file list, since Max has no element to return.
        /// </summary>
        private DateTime GetLastModification() => SourceFiles.Select(i => File.GetLastWriteTime(i)).Max();
        private void LoadFiles()
        {

            // Replaces the whole dictionary rather than merging, so keys removed from the files
            // disappear on reload.
            Resources = LocalizationProvider.ReadResX(SourceFiles);
            lastModification = GetLastModification();
        }

        /// <summary>
        /// Checks if files need to be reloaded.
        /// </summary>
        public void CheckModifications()
        {
            // Any change of the newest write time triggers a reload, including a file being set
            // back to an older time.
            if (lastModification != GetLastModification())
            {
                LoadFiles();
            }
        }
        #endregion
    }
}
