namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using CyriRen.Atlas6.Common;

    /// <summary>
    /// Base class that supports loading and storing the excluded item names
    /// </summary>
    internal class ExcludedItemsBase : Dictionary<string, int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcludedItemsBase"/> class.
        /// </summary>
        protected ExcludedItemsBase()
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
            // A missing file or a read error leaves the set empty or partly filled, so fewer items
            // are excluded.
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                path = Path.Combine(path, filename);

                // Load the file data
                if (File.Exists(path))
                {
                    foreach (var item in File.ReadLines(path))
                    {
                        string dataLine = item.Trim();
                        if (dataLine.Length == 0)
                        {
                            continue;
                        }

                        // Lines that do not start with a letter or underscore, such as '#' comment
                        // lines, are ignored.
                        if (!(char.IsLetter(dataLine[0]) || (dataLine[0] == '_')))
                        {
                            continue;
                        }

                        // The whole trimmed line is the key and the value is not used; repeated
                        // lines collapse into one entry.
                        this[dataLine] = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
            }
        }
    }
}
