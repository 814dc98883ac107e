/*
 * Loads project, query and parameter entries from the custom XML parts of a spreadsheet workbook
 * into in-memory lists, lets callers edit those lists, and records each edit as a deferred action
 * to replay on the file. Open must run first: it remembers the file, drops any pending actions and
 * fills the lists from a read-only open. Delete and save calls change the lists at once and queue
 * a matching action. Apply then reopens the file for writing and runs the queued actions in the
 * order they were added. Parts are matched by running an XPath, with the "g" prefix bound to the
 * entries' namespace, against each part's XML.
 */
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
    public class DocumentManager
    {
        public void Open(FileInfo file)
        {
            File = file;
            // Pending actions are cleared so that edits queued for an earlier file are not
            // replayed by Apply on this one.
            Actions.Clear();

            // The file is opened read-only here; only Apply writes to it.
            using (var spreadSheetDocument = SpreadsheetDocument.Open(file.FullName, false))
            {
                // Entries that fail to deserialize come back as null from Util.Deserialize and
                // are left out of these lists.
                this.Projects = FindParts(spreadSheetDocument.WorkbookPart.CustomXmlParts.ToList(), "/g:AtlasProjectEntry").Select(cxp => Util.Deserialize<AtlasProjectEntry>(cxp.GetStream())).Where(e => e != null).ToList();
                this.QueryEntries = FindParts(spreadSheetDocument.WorkbookPart.CustomXmlParts.ToList(), "/g:AtlasQueryEntry").Select(cxp => Util.Deserialize<AtlasQueryEntry>(cxp.GetStream())).Where(e => e != null).ToList();
                this.Parameters = FindParts(spreadSheetDocument.WorkbookPart.CustomXmlParts.ToList(), "/g:DocumentParameter").Select(cxp => Util.Deserialize<DocumentParameter>(cxp.GetStream())).Where(e => e != null).ToList();
            }
        }

        private FileInfo File { get; set; }

        public IEnumerable<ClientQuery> GetQueries()
        {
            return this.QueryEntries.Select(q => q.Query);
        }

        public void DeleteQuery(string id)
        {
            // Matches are copied with ToList before removal, because removing from the list while
            // enumerating the Where would throw. The id comparison here is case-sensitive, unlike
            // GetQuery.
            foreach (var entry in this.QueryEntries.Where(q => q.QueryDetails.Id.Equals(id)).ToList())
            {
                QueryEntries.Remove(entry);
            }

            // The file change is deferred: the lambda captures id and only runs when Apply is
            // called.
            Action<SpreadsheetDocument> action = (doc) =>
            {
                // The id is turned into an XPath literal so quotes inside it cannot break the
                // expression. ToList finds every matching part before any of them is deleted.
                foreach (var part in FindParts(doc.WorkbookPart.CustomXmlParts.ToList(), $"/g:AtlasQueryEntry[g:QueryDetails/g:Id={ToXPathLiteral(id)}]").ToList())
                {
                    doc.WorkbookPart.DeletePart(part);
                }
            };

            Actions.Add(action);
        }

        public void DeleteProject(string id)
        {
            foreach (var entry in Projects.Where(q => q.Details.Id.Equals(id)).ToList())
            {
                Projects.Remove(entry);
            }

            Action<SpreadsheetDocument> action = (doc) =>
            {
                foreach (var part in FindParts(doc.WorkbookPart.CustomXmlParts.ToList(), $"/g:AtlasProjectEntry[g:Details/g:Id={ToXPathLiteral(id)}]").ToList())
                {
                    doc.WorkbookPart.DeletePart(part);
                }
            };

            Actions.Add(action);
        }

        /// <summary>
        /// Builds a quoted XPath string literal for any value, since XPath has no escape
        /// characters. A null value is treated as empty. For example, abc becomes "abc", a"b
        /// becomes 'a"b', and a"b'c becomes concat("a", '"', "b'c").
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// Lazily yields each part that parses as XML and in which the XPath selects at least one
        /// element. A path such as /g:AtlasQueryEntry matches only a part whose root is that
        /// element.
        /// </summary>
        private IEnumerable<CustomXmlPart> FindParts(List<CustomXmlPart> xmlParts, string xpath)
        {
            var nsm = new XmlNamespaceManager(new NameTable());
            nsm.AddNamespace("g", "http://www.cyriren.com.au/Atlas6");

            foreach (var part in xmlParts)
            {
                // IsValidXml runs before XDocument.Load, so a part whose first node cannot be read
                // is skipped instead of throwing. Each part's stream is opened once for the check
                // and again for the load.
                if (IsValidXml(part) && XDocument.Load(part.GetStream()).XPathSelectElement(xpath, nsm) != null)
                {
                    yield return part;
                }
            }
        }

        /// <summary>
        /// Only the first XML node is read, so the check says whether the part starts as readable
        /// XML. Any exception is treated as invalid.
        /// </summary>
        [DebuggerStepThrough]
        private bool IsValidXml(CustomXmlPart part)
        {
            try
            {
                using (var stream = part.GetStream())
                {
                    var reader = XmlReader.Create(stream);
                    return reader.Read();
                }
            }
            catch (Exception)
            {
                return false;

            }
        }

        public void Apply()
        {
            // Opened for writing. Actions run in queue order, so the delete that SaveQuery queues
            // runs before its add.
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(File.FullName, true))
            {
                foreach (var action in Actions)
                {
                    action(spreadsheetDocument);
                }

                spreadsheetDocument.WorkbookPart.Workbook.Save();
                spreadsheetDocument.Dispose();
            }

        }


        /// <summary>
        /// The name match is exact and case-sensitive. Returns null when no parameter has the name.
        /// </summary>
        public DocumentParameter GetParameter(string parameterName)
        {
            return this.Parameters.FirstOrDefault(p => p.Name.Equals(parameterName));
        }

        public void AddParameter(DocumentParameter parameter)
        {
            // If a parameter with the same name exists, only its Value is copied over and the
            // passed object is not stored. This changes only the in-memory list, and no action is
            // queued.
            var existing = this.GetParameter(parameter.Name);
            if (existing != null)
            {
                existing.Value = parameter.Value;
            }
            else
            {
                this.Parameters.Add(parameter);
            }
        }

        public void SaveQuery(ClientQuery query)
        {
            // ContentControlTitle serves as the entry id. Deleting that id first makes a save
            // replace any earlier entry and part rather than add a second one.
            var id = query.ContentControlTitle;
            DeleteQuery(id);

            var queryEntry = new AtlasQueryEntry
            {
                QueryDetails = QueryDetails.Create(id, query),
                Query = query,
            };

            QueryEntries.Add(queryEntry);
            // The entry is serialized into a new part only when Apply runs, so changes made to
            // queryEntry before then are written too.
            Actions.Add((doc) => Util.Serialize(doc.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml).GetStream(), queryEntry));
        }

        public Project FindProject(string projectName)
        {
            // Looked up by Details.Id with a case-sensitive match. Returns null when no project
            // matches.
            return Projects.FirstOrDefault(p => p.Details.Id.Equals(projectName))?.Project;
        }

        public ClientQuery GetQuery(string queryName)
        {
            // Unlike DeleteQuery, this match ignores case using invariant culture, and it returns
            // the first hit.
            return QueryEntries.Where(q => q.QueryDetails.Id.Equals(queryName, StringComparison.InvariantCultureIgnoreCase)).Select(q => q.Query).FirstOrDefault();
        }

        public void DeleteAllQueries()
        {
            // Ids are copied first because DeleteQuery removes entries from QueryEntries. One
            // delete action is queued per id.
            foreach (var query in QueryEntries.Select(q => q.QueryDetails.Id).ToList())
            {
                this.DeleteQuery(query);
            }
        }

        public void DeleteAllProjects()
        {
            // Ids are copied first because DeleteProject removes entries from Projects.
            foreach (var project in Projects.Select(q => q.Details.Id).ToList())
            {
                this.DeleteProject(project);
            }
        }

        private List<AtlasProjectEntry> Projects { get; set; } = new List<AtlasProjectEntry>();
        public List<AtlasQueryEntry> QueryEntries { get; set; } = new List<AtlasQueryEntry>();
        private List<DocumentParameter> Parameters { get; set; } = new List<DocumentParameter>();

        /// <summary>
        /// Holds the pending file edits in order. Delete and save calls add to it, and Apply
        /// consumes it.
        /// </summary>
        private List<Action<SpreadsheetDocument>> Actions { get; set; } = new List<Action<SpreadsheetDocument>>();
    }
}
