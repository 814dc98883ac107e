/*
 * Produces a content name that is not already taken, as judged by the ContentNameExists callback,
 * which must be set before use. Blank input becomes "AtlasContent", and a taken name gets a
 * numeric suffix counted up from 1.
 */
using System.Text.RegularExpressions;
namespace CyriRen.Atlas6.Controls.MVM
{
    public class UniqueNameResolver
    {
        public System.Func<string, bool> ContentNameExists { private get; set; }

        public string GetUniqueContentName(string contentName, bool replaceInvalidChar)
        {
            contentName = contentName ?? "";
            contentName = contentName.Trim();
            if (string.IsNullOrEmpty(contentName))
            {
                contentName = "AtlasContent";
            }

            if (replaceInvalidChar)
            {
                // replace invalid characters in the content name
                contentName = ReplaceInvalidCharacters(contentName);
            }

            if (!ContentNameExists(contentName)) return contentName;
            
            // Prefix is greedy, so only the last digit is dropped: "Sheet12" tries Sheet11,
            // Sheet12, Sheet13 and so on. A name with no trailing digit gets "_" appended, so
            // "Report" tries Report_1 first.
            var m = Regex.Match(contentName, @"^(?<Prefix>.+)(?<digit>\d+)$");
            if (m.Success)
                contentName = m.Groups["Prefix"].Value;
            else
                contentName += "_";

            var iout = 1;
            string newName;
            do
            {
                newName = string.Format("{0}{1}", contentName, iout++);
            } while (ContentNameExists(newName));

            return newName;
        }

        /// <summary>
        /// Matches any character that is not a word character, so "my report.xls" becomes
        /// "my_report_xls".
        /// </summary>
        private static Regex _invalidContentName = new Regex(@"[^\w\d_]");
        public static string ReplaceInvalidCharacters(string contentName)
        {
            return _invalidContentName.Replace(contentName, "_");
        }
    }
}
