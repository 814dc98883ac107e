namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;

    using CyriRen.Atlas6.Common;

    /// <summary>
    /// Base class that supports loading the lookup transforms
    /// </summary>
    internal abstract class LookupsBase : Dictionary<string, string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupsBase"/> class.
        /// </summary>
        protected LookupsBase()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Load entries from the specified file.
        /// </summary>
        /// <param name="filename">
        /// Name of the file to load from
        /// </param>
        protected void LoadFromFile(string filename)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                path = Path.Combine(path, filename);

                // Load the file data
                if (File.Exists(path))
                {
                    // Each line is split on spaces and tabs; only the first two tokens are used,
                    // and any others are ignored.
                    char[] splitChars = " \t".ToCharArray();
                    foreach (var lineText in File.ReadLines(path))
                    {
                        string text = lineText.Trim();
                        if (text.Length == 0)
                        {
                            continue;
                        }

                        string[] splits = text.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
                        // A line with only a key and no value is skipped.
                        if (splits.Length <= 1)
                        {
                            continue;
                        }

                        string key = splits[0];
                        // A line whose key does not start with a letter or underscore is skipped,
                        // which lets '#' and similar lines serve as comments.
                        if (!char.IsLetter(key[0]) && (key[0] != '_'))
                        {
                            continue;
                        }

                        // If a key appears more than once, the last line wins.
                        this[key] = splits[1];
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the entries loaded so far are kept, so the table may be
                // only partly filled.
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
            }
        }

        /// <summary>
        /// Performs the transforms described in the HubSpot Engagement Adapter lookups
        /// </summary>
        /// <param name="name">
        /// The field or entity name to transform
        /// </param>
        /// <returns>
        /// The transformed name
        /// </returns>
        protected string DoTransform(string name)
        {
            StringBuilder sb = new StringBuilder();

            // Capitalises the first character and every character after an underscore, and drops
            // the underscores: "deal_stage" becomes "DealStage". A name that is already
            // capitalised is left as it is.
            bool upper = true;
            foreach (char ch in name)
            {
                if (ch == '_')
                {
                    upper = true;
                    continue;
                }

                sb.Append(upper ? char.ToUpper(ch) : ch);
                upper = false;
            }

            return sb.ToString();
        }
    }
}
