/*
 * Supplies the fixed list of language codes and names the application offers, and a Language type
 * that compares by Code. AppLabel builds the list and Language holds one entry with a display
 * string. Because Language implements IEquatable, lookups such as List.Contains or IndexOf on that
 * list match on Code alone, ignoring case and Description.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common
{
    public static class AppLabel
    {
        /// <summary>
        /// A new list is built on every get, so a caller can change its copy without affecting
        /// other callers. The cost is that the list is rebuilt on each access.
        /// </summary>
        public static IList<Language> LanguagesSupported
        {
            get
            {
                return new List<Language>
                {
                    new Language {Code = "ar", Description = "Arabic"},
                    new Language {Code = "zh-hans", Description = "Chinese - China"},
                    new Language {Code = "cs", Description = "Czech"},
                    new Language {Code = "da", Description = "Danish"},
                    new Language {Code = "nl", Description = "Dutch"},
                    new Language {Code = "nl-be", Description = "Dutch - Belgium"},
                    new Language {Code = "en-au", Description = "English - Australia"},
                    new Language {Code = "en-ca", Description = "English - Canada"},
                    new Language {Code = "en-ie", Description = "English - Ireland"},
                    new Language {Code = "en-in", Description = "English - India"},
                    new Language {Code = "en-my", Description = "English - Malaysia"},
                    new Language {Code = "en-nz", Description = "English - New Zealand"},
                    new Language {Code = "en-sg", Description = "English - Singapore"},
                    new Language {Code = "en-za", Description = "English - South Africa"},
                    new Language {Code = "en-gb", Description = "English - United Kingdom"},
                    new Language {Code = "en-us", Description = "English - United States"},
                    new Language {Code = "et", Description = "Estonian"},
                    new Language {Code = "fi", Description = "Finnish"},
                    new Language {Code = "fr", Description = "French"},
                    new Language {Code = "fr-be", Description = "French - Belgium"},
                    new Language {Code = "fr-ca", Description = "French - Canada"},
                    new Language {Code = "fr-ch", Description = "French - Switzerland"},
                    new Language {Code = "de", Description = "German"},
                    new Language {Code = "de-at", Description = "German - Austria"},
                    new Language {Code = "de-ch", Description = "German - Switzerland"},
                    new Language {Code = "hu", Description = "Hungarian"},
                    new Language {Code = "is", Description = "Icelandic"},
                    new Language {Code = "it", Description = "Italian"},
                    new Language {Code = "it-ch", Description = "Italian - Switzerland"},
                    new Language {Code = "ja", Description = "Japanese"},
                    new Language {Code = "lv", Description = "Latvian"},
                    new Language {Code = "lt", Description = "Lithuanian"},
                    new Language {Code = "nb-no", Description = "Norwegian - Norway"},
                    new Language {Code = "pl", Description = "Polish"},
                    new Language {Code = "pt-br", Description = "Portuguese - Brazil"},
                    new Language {Code = "ru", Description = "Russian"},
                    new Language {Code = "es", Description = "Spanish"},
                    new Language {Code = "es-mx", Description = "Spanish - Mexico"},
                    new Language {Code = "sv", Description = "Swedish"},
                    new Language {Code = "th", Description = "Thai"}
                };
            }
        }
    }

    public class Language : IEquatable<Language>
    {
        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Combines the two fields, so the Canadian French entry shows as "fr-ca - French -
        /// Canada".
        /// </summary>
        public string LanguageDisplay
        {
            get { return string.Format("{0} - {1}", Code, Description); }
        }

        /// <summary>
        /// Only IEquatable&lt;Language&gt;.Equals is defined here. object.Equals, GetHashCode and
        /// == still compare references, so HashSet or Dictionary keys and == do not use the Code
        /// match. Passing null for other throws NullReferenceException.
        /// </summary>
        public bool Equals(Language other)
        {
            // Uses a current-culture, case-insensitive compare, so "EN-GB" equals "en-gb" whatever
            // the Descriptions are.
            return string.Compare(Code, other.Code, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
    }
}
