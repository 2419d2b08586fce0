using System.ComponentModel;

namespace WelraLix
{
    /// <summary>
    /// Cached event arguments for the properties LocalizationProvider raises.
    /// </summary>
    internal static class ChangedPropertyArgs
    {
        public static readonly PropertyChangedEventArgs Languages = new PropertyChangedEventArgs(nameof(LocalizationProvider.Languages));
        public static readonly PropertyChangedEventArgs CurrentLanguage = new PropertyChangedEventArgs(nameof(LocalizationProvider.CurrentLanguage));
    }
}
