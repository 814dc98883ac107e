/*
 * Supplies a fixed catalogue of 41 languages, ordered by description. Each entry pairs a lowercase
 * culture-style code with a readable name. Bare codes such as "nl" stand for the language in
 * general, and hyphenated codes such as "nl-be" name a regional variant listed beside it. The
 * Language type is a plain mutable pair with no validation of either property.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon
{
    public static class AppLabel
    {
        /// <summary>
        /// Every read builds a new list and 41 new Language objects. A caller may therefore sort,
        /// add to or edit the result without changing what the next read returns, but each read
        /// allocates again.
        /// </summary>
        public static IList<Language> LanguagesSupported
        {
            get
            {
                // Codes are all lowercase, and Chinese uses the script form "zh-hans" rather than
                // a region. An ordinal lookup with "en-US" would not find "en-us", so matching
                // needs a case-insensitive comparison.
                return new List<Language> {
                    new Language() { Code = "ar", Description = "Arabic"},
                    new Language() { Code = "zh-hans", Description = "Chinese - China"},
                    new Language() { Code = "cs", Description = "Czech"},
                    new Language() { Code = "da", Description = "Danish"},
                    new Language() { Code = "nl", Description = "Dutch"},
                    new Language() { Code = "nl-be", Description = "Dutch - Belgium"},
                    new Language() { Code = "en-au", Description = "English - Australia"},
                    new Language() { Code = "en-ca", Description = "English - Canada"},
                    new Language() { Code = "en-ie", Description = "English - Ireland"},
                    new Language() { Code = "en-in", Description = "English - India"},
                    new Language() { Code = "en-my", Description = "English - Malaysia"},
                    new Language() { Code = "en-nz", Description = "English - New Zealand"},
                    new Language() { Code = "en-sg", Description = "English - Singapore"},
                    new Language() { Code = "en-za", Description = "English - South Africa"},
                    new Language() { Code = "en-gb", Description = "English - United Kingdom"},
                    new Language() { Code = "en-us", Description = "English - United States"},
                    new Language() { Code = "et", Description = "Estonian"},
                    new Language() { Code = "fi", Description = "Finnish"},
                    new Language() { Code = "fr", Description = "French"},
                    new Language() { Code = "fr-be", Description = "French - Belgium"},
                    new Language() { Code = "fr-ca", Description = "French - Canada"},
                    new Language() { Code = "fr-ch", Description = "French - Switzerland"},
                    new Language() { Code = "de", Description = "German"},
                    new Language() { Code = "de-at", Description = "German - Austria"},
                    new Language() { Code = "de-ch", Description = "German - Switzerland"},
                    new Language() { Code = "hu", Description = "Hungarian"},
                    new Language() { Code = "is", Description = "Icelandic"},
                    new Language() { Code = "it", Description = "Italian"},
                    new Language() { Code = "it-ch", Description = "Italian - Switzerland"},
                    new Language() { Code = "ja", Description = "Japanese"},
                    new Language() { Code = "lv", Description = "Latvian"},
                    new Language() { Code = "lt", Description = "Lithuanian"},
                    new Language() { Code = "nb-no", Description = "Norwegian - Norway"},
                    new Language() { Code = "pl", Description = "Polish"},
                    new Language() { Code = "pt-br", Description = "Portuguese - Brazil"},
                    new Language() { Code = "ru", Description = "Russian"},
                    new Language() { Code = "es", Description = "Spanish"},
                    new Language() { Code = "es-mx", Description = "Spanish - Mexico"},
                    new Language() { Code = "sv", Description = "Swedish"},
                    new Language() { Code = "th", Description = "Thai"},
                    new Language() { Code = "tr", Description = "Turkish"}
                };
            }
        }
    }

    /// <summary>
    /// Holds one catalogue entry. Code and Description stay null when a Language is created without
    /// an object initializer.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Either a bare language code or a language-region pair, for example "fr-ca" beside the
        /// plain "fr".
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
