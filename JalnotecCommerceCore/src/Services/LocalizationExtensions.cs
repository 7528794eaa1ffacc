namespace Jalnotec.Commerce.Core.Services
{
    using System.Collections.Generic;

    /// <summary>
    /// Translates the app's fixed texts into the current language. The English text itself is
    /// the key, so a text with no translation, or any text while no language is loaded, comes
    /// back unchanged.
    /// </summary>
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Replaced as a whole by the localization service, never edited in place, so readers on
        /// other threads always see a complete table.
        /// </summary>
        private static volatile IReadOnlyDictionary<string, string> translations = new Dictionary<string, string>();

        public static string Localized(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return translations.TryGetValue(text, out var translation) && !string.IsNullOrEmpty(translation) ? translation : text;
        }

        /// <summary>
        /// The same lookup as a plain static method, so files that import this class with "using
        /// static" can call Localized(text) by its simple name, which C# does not allow for an
        /// extension method. Any arguments are then filled into the translated text's
        /// placeholders.
        /// </summary>
        public static string Localized(string text, params object[] formatArguments)
        {
            var localized = text.Localized();
            return formatArguments == null || formatArguments.Length == 0 || localized == null ? localized : string.Format(localized, formatArguments);
        }

        internal static void SetTranslations(IReadOnlyDictionary<string, string> newTranslations)
        {
            translations = newTranslations ?? new Dictionary<string, string>();
        }
    }
}
