/*
 * Loads .resx string tables from a Languages folder, resolved against the current directory, and
 * groups them into one Language per culture. It serves lookups through a lazily created shared
 * Instance. The constructor builds Languages, picks the "en" entry as the default and makes it
 * current. GetValue then resolves a key from the current language, falls back to the default
 * language, and finally to the caller's value. Static helpers read and write .resx files as string
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.IO;
using System.Globalization;

namespace WelraLix
{
	public class LocalizationProvider : INotifyPropertyChanged
	{
		static object lockObj = new object();
		private static LocalizationProvider instance;
		private static readonly object padlock = new object();
		// The designer check is made through a lambda so that the type still loads where WPF is absent (Mono).
		private static bool DesignMode = IsInDesignMode(() => DesignerProperties.GetIsInDesignMode(new DependencyObject()));

		/// <summary>
		/// Any exception thrown by the check counts as not being in design mode.
		/// </summary>
		private static bool IsInDesignMode(Func<bool> check)
		{
			try { return check(); }
			catch (Exception) { return false; }
		}

		private List<Language> _Languages = new List<Language>();
		public List<Language> Languages
		{
			get { return _Languages; }
			set
			{
				if (Equals(_Languages, value))
					return;

				_Languages = value;
				RaisePropertyChanged(ChangedPropertyArgs.Languages);
			}
		}

		private Language _CurrentLanguage;
		public Language CurrentLanguage
		{
			get { return _CurrentLanguage; }
			set
			{
				// Assigning the language that is already current raises no events.
				if (Equals(_CurrentLanguage, value))
					return;

				_CurrentLanguage = value;

				// LanguageChanged fires before PropertyChanged, so its handlers already see the
				// new CurrentLanguage.
				OnCurrentLanguageChanged();

				RaisePropertyChanged(ChangedPropertyArgs.CurrentLanguage);
			}
		}

		public event EventHandler<Language> LanguageChanged;

		private Language DefaultLanguage;

		public LocalizationProvider()
		{
			languageFolder = "Languages";
			if (Directory.Exists(languageFolder))
			{
				// Grouping by culture lets, for example, Strings.fr.resx and Menu.fr.resx both
				// feed one French Language.
				foreach (var group in Directory.GetFiles(languageFolder, "*.resx").GroupBy(i => GetCulture(i)))
				{
					// A file whose suffix could not be turned into a culture yields a null key and
					// is skipped.
					if (group.Key == null) continue;

					Languages.Add(new Language(group.Key, group.ToList()));
				}

				// With no "en" files, DefaultLanguage and CurrentLanguage stay null, and GetValue
				// returns the caller's default.
				LoadDefaultLanguage();
				CurrentLanguage = DefaultLanguage;
			}
		}

		private CultureInfo GetCulture(string fileName)
		{
			// Strings.fr.resx splits into Strings and fr, giving culture fr; Strings.resx has no
			// suffix and maps to en.
			var codes = Path.GetFileNameWithoutExtension(fileName).Split('.');
			if (codes.Length == 1) return new CultureInfo("en");
			try
			{
				return new CultureInfo(codes.Last());
			}
			catch
			{

			}

			return null;
		}

		private void LoadDefaultLanguage()
		{
			DefaultLanguage = Languages.FirstOrDefault(i => i.Code == "en");
		}

		private string languageFolder;

		public void SetLanguage(string cultureCode)
		{
			// An unknown code selects the default language rather than keeping the current one.
			CurrentLanguage = Languages.FirstOrDefault(i => i.Code == cultureCode) ?? DefaultLanguage;
		}

		public void OnCurrentLanguageChanged()
		{
			LanguageChanged?.Invoke(this, CurrentLanguage);
		}

		public static LocalizationProvider Instance
		{
			get
			{
				// The outer test skips the lock once the provider exists, and the inner test stops
				// two threads that both saw null from each building one.
				if (instance == null)
				{
					lock (padlock)
					{
						if (instance == null)
						{
							instance = new LocalizationProvider();
						}
					}
				}

				return instance;
			}
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="E:PropertyChanged"/> event with the provided arguments.
		/// </summary>
		/// <param name="eventArgs">Arguments of the event being raised.</param>
		protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Copying the handler first keeps a concurrent unsubscribe from nulling it between the
			// test and the call.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, eventArgs);
		}

		public string GetValue(string key, string defaultValue, bool allowLocFileAdd = true)
		{
			if (DefaultLanguage == null) return defaultValue;

			if (DesignMode)
				DefaultLanguage.CheckModifications();

			// An empty translation counts as missing, so the default language's entry is returned
			// instead, even if that entry is itself empty.
			if (CurrentLanguage.TryGetValue(key, out string value) && !string.IsNullOrEmpty(value))
			{
				return value;
			}
			else if (DefaultLanguage.TryGetValue(key, out value))
			{
				return value;
			}
			else
				return defaultValue;
		}

		public static void WriteResX(string fileName, Dictionary<string, string> ressources)
		{
			// Disposing the writer is what writes the file.
			using (IResourceWriter rw = new ResXResourceWriter(fileName))
			{
				foreach (KeyValuePair<string, string> item in ressources)
				{
					rw.AddResource(item.Key, item.Value);
				}
			}
		}

		public static Dictionary<string, string> ReadResX(string fileName)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			using (IResourceReader rr = new ResXResourceReader(fileName))
			{
				foreach (DictionaryEntry item in rr)
				{
					// Keys compare case-insensitively, so a later duplicate overwrites an earlier
					// one, and any non-string value is stored as null.
					result[item.Key.ToString()] = item.Value as string;
				}
			}

			return result;
		}

		public static Dictionary<string, string> ReadResX(IEnumerable<string> files)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			foreach (var file in files)
			{
				foreach (var item in ReadResX(file))
				{
					// For a key found in several files, the last file read wins.
					result[item.Key] = item.Value;
				}
			}

			return result;
		}
	}
}
