using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace WelraLix
{
    /// <summary>
    /// Provide a string localized from xml files in a folder selected for the localization
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class SLoc : MarkupExtension
    {
        protected SLoc() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLoc"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="defaultText">The text that will be displayed if there is no matching key in the language file.</param>
        public SLoc(string resourceKey, string defaultText)
        {
            ResourceKey = resourceKey;
            DefaultText = defaultText;
        }

        public SLoc(string resourceKey) => ResourceKey = resourceKey;

        [ConstructorArgument("resourceKey")]
        public string ResourceKey { get; set; }

        [ConstructorArgument("defaultText")]
        public string DefaultText { get; set; }

        /// <summary>
        /// Sealed so derived markup extensions cannot change how the text is resolved.
        /// </summary>
        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {

            // A missing key is treated as a layout mistake and throws instead of showing the
            // default.
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException(
                    "The ResourceKey property cannot be null or empty");
            }

            // The default is shown when the lookup returns null; unlike GetValue below, there is
            // no fallback to the key, so a null default gives a null text.
            return LocalizationProvider.Instance.GetValue(ResourceKey, DefaultText, true) ?? DefaultText;
        }

        public static string GetValue(string resourceKey, string defaultText = null)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new InvalidOperationException(
                    "The ResourceKey property cannot be null or empty");
            }

            // The fallback order is translated text, then the given default, then the key itself,
            // so callers in code always get a non-null string.
            return LocalizationProvider.Instance.GetValue(resourceKey, defaultText, true) ?? defaultText ?? resourceKey;
        }

    }

    /// <summary>
    /// Provide a string localized from xml files in a folder selected for the localization
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class SLocE : MarkupExtension
    {
        protected SLocE() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLocE"/> class.
        /// </summary>
        /// <param name="defaultText">The text that will be displayed if there is no matching key in the language file.</param>
        public SLocE(string defaultText) => DefaultText = defaultText;

        [ConstructorArgument("defaultText")]
        public string DefaultText { get; set; }

        /// <summary>
        /// The default text itself serves as the key, so the literal English text in the layout is
        /// what gets looked up in the resource files.
        /// </summary>
        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {

            if (string.IsNullOrEmpty(DefaultText))
            {
                throw new InvalidOperationException(
                    "The DefaultText property cannot be null or empty");
            }

            return LocalizationProvider.Instance.GetValue(DefaultText, DefaultText, true) ?? DefaultText;
        }

        public static string GetValue(string resourceKey, string defaultText = null)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new InvalidOperationException(
                    "The ResourceKey property cannot be null or empty");
            }

            return LocalizationProvider.Instance.GetValue(resourceKey, defaultText, true) ?? defaultText ?? resourceKey;
        }

    }

    /// <summary>
    /// Provide an int localized from xml files in a folder selected for the localization
    /// </summary>
    [MarkupExtensionReturnType(typeof(int))]
    public class ILoc : MarkupExtension
    {
        protected ILoc() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ILoc"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="defaultValue">The value to use if there is no matching key in the language file or the value is not an int.</param>
        public ILoc(string resourceKey, int defaultValue)
        {
            ResourceKey = resourceKey;
            DefaultValue = defaultValue;
        }

        public ILoc(string resourceKey) => ResourceKey = resourceKey;

        private string ResourceKey { get; set; }

        private int DefaultValue { get; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException(
                    "The ResourceKey property cannot be null or empty");
            }

            // Whatever comes back is parsed as an int, so a translated value that is not an
            // integer throws here rather than falling back to DefaultValue.
            string text = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString(), true);

            if (text == null)
            {
                text = DefaultValue.ToString();
            }

            // Parsing uses the current thread culture, so the resource text must match that
            // culture's number format.
            return int.Parse(text);
        }
    }

    /// <summary>
    /// Provide an double localized from xml files in a folder selected for the localization
    /// </summary>
    [MarkupExtensionReturnType(typeof(double))]
    public class DLoc : MarkupExtension
    {
        protected DLoc() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DLoc"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="defaultValue">The value to use if there is no matching key in the language file or the value is not a double.</param>
        public DLoc(string resourceKey, double defaultValue)
        {
            ResourceKey = resourceKey;
            DefaultValue = defaultValue;
        }

        public DLoc(string resourceKey) => ResourceKey = resourceKey;

        private string ResourceKey { get; set; }

        private double DefaultValue { get; }

        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
            {
                throw new InvalidOperationException(
                    "The ResourceKey property cannot be null or empty");
            }

            // The default is formatted and later parsed with the current culture, so it survives
            // the round trip unchanged, for example 1.5 written as "1,5" under French.
            string text = LocalizationProvider.Instance.GetValue(ResourceKey, DefaultValue.ToString(), true);

            if (text == null)
            {
                text = DefaultValue.ToString();
            }

            // A resource value that is not a valid double for the current culture throws
            // FormatException.
            return double.Parse(text);
        }
    }
}
