using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace belsatra.Views.Common
{
    /// <summary>
    /// The wizard's texts: one dictionary per language, Languages/{lang}.xaml in this assembly.
    /// </summary>
    public static class InstallLanguage
    {
        /// <summary>
        /// The language shipped with the plug-in, used when the asked one has no dictionary.
        /// </summary>
        public const string DefaultLanguage = "en-US";

        private const string LanguageFolder = "/belsatra;component/src/Languages/";

        /// <summary>
        /// Merges the dictionary of lang (e.g. "en-US") into resources, in place of a language
        /// dictionary merged before; returns the merged dictionary.
        /// </summary>
        public static ResourceDictionary ChangeLanguage(ResourceDictionary resources, string lang)
        {
            var dictionary = Load(lang) ?? Load(DefaultLanguage);
            var merged = resources.MergedDictionaries;
            var old = merged.Where(a => a.Source != null && a.Source.OriginalString.Contains(LanguageFolder)).ToList();
            foreach (var d in old)
            {
                merged.Remove(d);
            }
            merged.Add(dictionary);
            return dictionary;
        }

        private static ResourceDictionary Load(string lang)
        {
            if (string.IsNullOrEmpty(lang))
            {
                return null;
            }
            try
            {
                var uri = new Uri($"pack://application:,,,{LanguageFolder}{lang}.xaml", UriKind.Absolute);
                return new ResourceDictionary { Source = uri };
            }
            catch (IOException)
            {
                // No dictionary for this language in the assembly.
                return null;
            }
        }
    }
}
