/*
 * Keeps Atlas queries, upload queries, projects, document parameters and batch tasks inside an
 * Office document as custom XML parts, one part per item. Each part has a root element in the
 * Atlas6 namespace that names its kind, and an Id or Name element that identifies it. Every
 * operation reads the part collection from the ICustomXMLPartsSource and narrows it with
 * FindXmlParts, using an XPath built from a root name and an id escaped by XPathLiteral. It then
 * either deserializes the matches with DataContractSerializer or deletes them. Saving is
 * delete-then-add, so a save replaces every earlier part with the same id, and COM objects met
 * along the way are handed to a ComManager inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Microsoft.Office.Core;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// Implements both query-manager interfaces over a single parts source; it keeps no cache, so
    /// every call reads the document's parts again and always sees edits made by earlier calls.
    /// </summary>
    public class AddinQueryManager : IDocumentQueryManager, IFormulaDocumentQueryManager
    {
        /// <summary>
        /// Supplies the document's CustomXMLParts collection; GetCustomXmlParts is the only reader,
        /// and the result may be null.
        /// </summary>
        private ICustomXMLPartsSource Source { get; set; }

        /// <summary>
        /// The source is stored as given. ActiveState starts as a delegate that always returns
        /// true, so every operation that checks it runs until the host replaces the delegate.
        /// </summary>
        public AddinQueryManager(ICustomXMLPartsSource source)
        {
            Source = source;
            ActiveState = () => true;
        }


        /// <summary>
        /// Shared reader for every stored type: it wraps the string in an XmlReader and lets a
        /// DataContractSerializer for T read it. A null or empty string throws before a serializer
        /// is created, and malformed XML throws from ReadObject.
        /// </summary>
        private static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new Exception("Cannot deserialize empty XML to " + typeof(T));
            }

            DataContractSerializer ser = new DataContractSerializer(typeof(T));


            XmlReader stringReader = XmlReader.Create(new StringReader(xml));
            return (T)ser.ReadObject(stringReader);
        }



        private AtlasProjectEntry DeserializeProject(string xml)
        {
            return Deserialize<AtlasProjectEntry>(xml);
        }

        /// <summary>
        /// Any failure, including empty XML or a root that does not fit AtlasProjectEntry, becomes
        /// null; the project listings filter on null, so an unreadable part is silently dropped
        /// from their results.
        /// </summary>
        private AtlasProjectEntry? TryDeserializeProject(CustomXMLPart part)
        {
            try
            {
                return DeserializeProject(part.XML);
            }
            catch
            {
                return null;
            }
        }

        private AtlasQueryEntry DeserializeEntry(string xml)
        {
            return Deserialize<AtlasQueryEntry>(xml);
        }

        private QueryDetails DeserializeDetails(string xml)
        {
            return Deserialize<QueryDetails>(xml);
        }



        /// <summary>
        /// Keeps only the Query of the entry and wraps any failure in an exception whose message is
        /// prefixed, with the cause kept as the inner exception.
        /// </summary>
        private ClientQuery DeserializeQuery(string xml)
        {
            try
            {
                AtlasQueryEntry entry = DeserializeEntry(xml);
                return entry.Query;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to deserialize Atlas query: " + e.Message, e);
            }
        }

        /// <summary>
        /// The Details fragment is read as ProjectDetailsMeta and converted with GetDetails; a null
        /// result from the serializer yields null rather than an exception.
        /// </summary>
        private ProjectDetails DeserializeProjectDetails(string xml)
        {
            try
            {
                var project = Deserialize<ProjectDetailsMeta>(xml);
                return project?.GetDetails();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to deserialize Atlas Project details: " + e.Message, e);
            }
        }

        /// <summary>
        /// The g prefix in this XPath resolves only because FindXmlParts registered it on the
        /// part's namespace manager. If no Details node exists, reading XML from the null node
        /// throws NullReferenceException, which the bare catch turns into null.
        /// </summary>
        private ProjectDetails? TryDeserializeProjectDetails(CustomXMLPart part)
        {
            try
            {
                return DeserializeProjectDetails(part.SelectSingleNode("/g:AtlasProjectEntry/g:Details").XML);
            }
            catch
            {
                return null;
            }
        }

        private List<ClientQuery> DeserializeQueryXml(IEnumerable<CustomXMLPart> queryNodes)
        {
            return (from q in DeserializeQueryEntries(queryNodes)
                    select q.Query).ToList();
        }

        /// <summary>
        /// Unlike the project readers, this has no per-part guard, so one unreadable query part
        /// makes the whole list call throw.
        /// </summary>
        private List<AtlasQueryEntry> DeserializeQueryEntries(IEnumerable<CustomXMLPart> queryNodes)
        {
            List<AtlasQueryEntry> queries = new List<AtlasQueryEntry>();
            foreach (CustomXMLPart xmlPart in queryNodes)
            {
                AtlasQueryEntry query = DeserializeEntry(xmlPart.XML);
                queries.Add(query);
            }

            return queries;
        }

        /// <summary>
        /// Get all projects
        /// </summary>
        /// <returns></returns>
        public List<Project> GetProjects()
        {
            // Any failure is written to the Atlas event log and an empty list is returned, so
            // callers cannot tell an error from a document with no projects.
            try
            {
                return InternalGetProjects();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected exception while getting projects", ex, EventLogEntryType.Error);
                return new List<Project>();
            }
        }

        /// <summary>
        /// isFormulaDrillDown filters by Details.IsFormula(): null keeps every project, true keeps
        /// only formula projects, and false keeps only the others. GetProjects passes null and
        /// GetFormulaProjects passes true.
        /// </summary>
        private List<Project> InternalGetProjects(bool? isFormulaDrillDown = null)
        {
            if (!ActiveState())
            {
                return new List<Project>();
            }

            using (var comMan = new ComManager())
            {
                // The parts collection and every matched part are handed to the ComManager, and
                // the query runs with ToList before the using block ends, so no deferred query
                // touches the parts after the manager is disposed.
                var parts = comMan.Add(GetCustomXmlParts())!;
                var projecXmlParts = GetAllProjectEntries(parts);
                comMan.AddRange(projecXmlParts);
                return (from cxp in projecXmlParts
                        let p = TryDeserializeProject(cxp)
                        where p != null
                        where isFormulaDrillDown == null || p.Details.IsFormula() == isFormulaDrillDown
                        select p.Project).ToList();
            }
        }

        /// <summary>
        /// Get all projects
        /// </summary>
        /// <returns></returns>
        public List<AtlasProjectEntry> GetProjectEntries(bool? isFormulaDrillDown = null)
        {
            if (!ActiveState())
            {
                return new List<AtlasProjectEntry>();
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var projecXmlParts = GetAllProjectEntries(parts);
                comMan.AddRange(projecXmlParts);
                return (from cxp in projecXmlParts
                        let p = TryDeserializeProject(cxp)
                        where p != null
                        where isFormulaDrillDown == null || p.Details.IsFormula() == isFormulaDrillDown
                        select p).ToList();
            }
        }



        public void SaveProject(string id, Project project)
        {
            InternalSaveProject(id, project, false);
        }

        public Project GetProject(string id)
        {
            return InternalGetProject(id, false);
        }

        /// <summary>
        /// Each matched part is read with DeserializeUploadQueryEntry, and no per-item guard is
        /// applied, so a malformed upload part makes the call throw.
        /// </summary>
        public List<UploadQuery> GetUploadQueries()
        {
            if (!ActiveState())
            {
                return new List<UploadQuery>();
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var uploadQueryNodes = GetAllUploadQueryEntries(parts);
                comMan.AddRange(uploadQueryNodes);
                return
                    (from node in uploadQueryNodes
                     select (DeserializeUploadQueryEntry(node.XML).UploadQuery))!
                   .ToList();
            }
        }

        /// <summary>
        /// Same steps as Deserialize, fixed to AtlasUploadQueryEntry; the message on empty input
        /// names AtlasQueryEntry.
        /// </summary>
        private AtlasUploadQueryEntry DeserializeUploadQueryEntry(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new Exception("Cannot deserialize empty XML to AtlasQueryEntry");
            }

            DataContractSerializer ser = new DataContractSerializer(typeof(AtlasUploadQueryEntry));

            var stringReader = XmlReader.Create(new StringReader(xml));
            return (AtlasUploadQueryEntry)ser.ReadObject(stringReader);
        }

        public void SaveUploadQuery(UploadQuery query)
        {
            if (!ActiveState())
            {
                return;
            }

            // The title doubles as the id, so saving two upload queries with the same title leaves
            // only the last one. DeleteUploadQuery runs in its own ComManager scope before the new
            // part is added in a separate one.
            string id = query.Title;
            DeleteUploadQuery(id);

            string xml = QuerySerializer.SaveUploadQuery(id, query);

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                AddCustomXmlPart(parts, xml);
            }
        }



        /// <summary>
        /// Deletes every project part whose Details/Id matches, so duplicates left in the document
        /// are all removed.
        /// </summary>
        public void DeleteProject(string id)
        {
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindAllProjects(xmlParts, id);
                comMan.AddRange(nodes);
                foreach (CustomXMLPart node in nodes)
                {
                    node.Delete();
                }
            }
        }




        /// <summary>
        /// Walks all parts and returns those whose root matches xpath. Built-in parts are skipped,
        /// and so are parts that do not declare the Atlas6 namespace. Before the XPath test, the
        /// namespace is mapped to the g prefix on that part, which every XPath in this class relies
        /// on. Parts that are not returned go to a local ComManager that is disposed here; returned
        /// parts are left to the caller, which is why callers AddRange them onto their own manager.
        /// </summary>
        private List<CustomXMLPart> FindXmlParts(CustomXMLParts? xmlParts, string xpath)
        {
            var queryNodes = new List<CustomXMLPart>();
            if (xmlParts != null)
            {
                using (ComManager comMan = new ComManager())
                {
                    foreach (CustomXMLPart part in xmlParts)
                    {
                        if (IsBuiltInCustomXMLPart(part))
                        {
                            comMan.Add(part);
                            continue;
                        }
                        // LookupPrefix gives the prefix the part already uses for the Atlas6
                        // namespace URI; an empty or null answer means the part does not use that
                        // namespace.
                        if (!string.IsNullOrEmpty(
                            part.NamespaceManager.LookupPrefix("http://www.cyriren.com.au/Atlas6")))
                        {
                            part.NamespaceManager.AddNamespace("g", "http://www.cyriren.com.au/Atlas6");

                            if (part.SelectSingleNode(xpath) != null)
                            {
                                queryNodes.Add(part);
                            }
                            else
                            {
                                comMan.Add(part);

                            }
                        }
                        else
                        {
                            comMan.Add(part);
                        }
                    }
                }
            }

            return queryNodes;
        }

        /// <summary>
        /// Builds an XPath string literal for any text, because XPath 1.0 has no escape character.
        /// If the text has no double quote it is wrapped in double quotes; if it has a double quote
        /// but no apostrophe it is wrapped in apostrophes. Otherwise every double quote is split
        /// out: a"b'c becomes concat("a", '"', "b'c"). A null value is treated as empty text.
        /// </summary>
        private static string XPathLiteral(string? value)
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
        /// A null part, or one whose BuiltIn property throws when read, counts as built-in, so
        /// FindXmlParts skips it rather than failing the whole scan.
        /// </summary>
        private static bool IsBuiltInCustomXMLPart(CustomXMLPart? cxp)
        {
            bool result = true;
            try
            {
                if (cxp != null)
                {
                    result = cxp.BuiltIn;
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Matches query entries by the Id nested under QueryDetails. This differs from the typed
        /// overload below, which expects Id directly under the root.
        /// </summary>
        public List<CustomXMLPart> FindQueriesById(CustomXMLParts? cxps, string id)
        {
            return FindXmlParts(cxps, string.Format("/g:AtlasQueryEntry[g:QueryDetails/g:Id={0}]", XPathLiteral(id)));
        }
        /// <summary>
        /// The XPath selects only parts of that root type whose g:Id element equals the given id.
        /// Get, Set and Delete all match through this overload.
        /// </summary>
        public List<CustomXMLPart> FindQueriesById(CustomXMLParts? xmlParts, string id, Type type)
        {
            // With T = ProjectDetailsMeta this builds /g:ProjectDetailsMeta[g:Id="x"], so the
            // stored root element name must equal the short class name.
            return FindXmlParts(xmlParts, string.Format("/g:{0}[g:Id={1}]", TypeClassName(type), XPathLiteral(id)));
        }

        /// <summary>
        /// Takes the text after the last dot of the type's full name; for a top-level type such as
        /// A.B.DocumentParameter this gives DocumentParameter, and for a nested type it keeps the
        /// Outer+Inner form.
        /// </summary>
        private string TypeClassName(Type type)
        {
            string[] parts = type.ToString().Split('.');
            return parts[parts.Length - 1];
        }




        public List<CustomXMLPart> FindUploadQueriesById(CustomXMLParts? cxps, string id)
        {
            return FindXmlParts(cxps, string.Format("/g:AtlasUploadQueryEntry[g:QueryDetails/g:Id={0}]", XPathLiteral(id)));
        }





        /// <summary>
        /// Returns every part whose Details/Id equals id; callers that need one item take the
        /// first.
        /// </summary>
        private List<CustomXMLPart> FindAllProjects(CustomXMLParts? cxps, string id)
        {
            return FindXmlParts(cxps, string.Format("/g:AtlasProjectEntry[g:Details/g:Id={0}]", XPathLiteral(id)));
        }


        private List<CustomXMLPart> GetAllProjectEntries(CustomXMLParts? parts)
        {
            return FindXmlParts(parts, "/g:AtlasProjectEntry");
        }

        /// <summary>
        /// Get all project names from Atlas queries, but only for the current document
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> GetProjectNames(bool? isFormulaDrillDown)
        {
            if (!ActiveState())
            {
                return new List<string>();
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var queryXmlParts = GetAllProjectEntries(parts);
                comMan.AddRange(queryXmlParts);

                return (from cxp in queryXmlParts
                        let p = TryDeserializeProjectDetails(cxp)
                        where p != null
                        where isFormulaDrillDown == null || p.IsFormula() == isFormulaDrillDown
                        select p.Id).ToList();
            }
        }


        private List<CustomXMLPart> GetAllQueryEntries(CustomXMLParts? parts)
        {
            return FindXmlParts(parts, "/g:AtlasQueryEntry");
        }


        /// <summary>
        /// Get Atlas query details from a CustomXMLPart
        /// </summary>
        /// <param name="part">The node to search</param>
        /// <returns>Query details if the node contains Atlas query details, otherwise null</returns>
        private QueryDetails GetQueryDetails(CustomXMLPart part)
        {
            return DeserializeDetails(part.SelectSingleNode("/g:AtlasQueryEntry/g:QueryDetails").XML);
        }

        /// <summary>
        /// Host-supplied switch; when it returns false, the methods that consult it return an empty
        /// list or null, or return without changing the document.
        /// </summary>
        public Func<bool> ActiveState { get; set; }

        /// <summary>
        /// Adds the XML as a new part when the collection exists; with no collection, the save
        /// silently does nothing.
        /// </summary>
        private static void AddCustomXmlPart(CustomXMLParts? cxps, string xml)
        {
            if (cxps != null)
            {
                cxps.Add(xml, Type.Missing);
            }
        }





        private List<CustomXMLPart> GetAllUploadQueryEntries(CustomXMLParts? parts)
        {
            return FindXmlParts(parts, "/g:AtlasUploadQueryEntry");
        }
        public void DeleteUploadQuery(string id)
        {
            if (!ActiveState())
            {
                return;
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var uploadQueryNodes = FindUploadQueriesById(parts, id);
                comMan.AddRange(uploadQueryNodes);
                foreach (CustomXMLPart node in uploadQueryNodes)
                {
                    node.Delete();
                }
            }
        }

        /// <summary>
        /// The isFormulaDrillDown flag is passed to QuerySerializer.SaveProject, and the
        /// Details.IsFormula() filters in the readers later test the saved project against it. The
        /// old parts are deleted before the new XML is added.
        /// </summary>
        private void InternalSaveProject(string id, Project project, bool isFormulaDrillDown)
        {
            if (!ActiveState())
            {
                return;
            }

            DeleteProject(id);

            string xml = QuerySerializer.SaveProject(id, project, isFormulaDrillDown);

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                AddCustomXmlPart(parts, xml);
            }
        }

        private Project? InternalGetProject(string id, bool isFormulaDrillDown)
        {
            if (!ActiveState())
            {
                return null;
            }

            var entry = GetProjectEntry(id, isFormulaDrillDown);
            return entry?.Project;
        }

        /// <summary>
        /// Only the first part with the id is read. If that part fails the formula filter, the
        /// result is null even when a later duplicate would pass. A malformed first part throws
        /// instead of being skipped.
        /// </summary>
        private AtlasProjectEntry? GetProjectEntry(string id, bool? isFormulaDrillDown)
        {
            AtlasProjectEntry? entry = null;
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindAllProjects(xmlParts, id);
                comMan.AddRange(nodes);
                var node = nodes.FirstOrDefault();

                if (node != null)
                {
                    var data = DeserializeProject(node.XML);
                    if (isFormulaDrillDown != null)
                    {
                        if (data.Details.IsFormula() == isFormulaDrillDown)
                        {
                            entry = data;
                        }
                    }
                    else
                    {
                        entry = data;
                    }
                }
            }
            return entry;
        }





        /// <summary>
        /// Replaces any stored query with this id by a freshly built entry. Because DeleteQuery
        /// checks ActiveState, a disabled state skips the delete but still adds the new part.
        /// </summary>
        public void SaveQuery(string id, ClientQuery query)
        {
            var entry = GetQueryEntry(id);

            DeleteQuery(id);
            string xml = QuerySerializer.SerializeQueryEntry(QuerySerializer.CreateQueryEntry(id, query));
            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                AddCustomXmlPart(parts, xml);
            }
        }

        public void DeleteQuery(string id)
        {
            if (!ActiveState())
            {
                return;
            }
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindQueriesById(xmlParts, id);
                comMan.AddRange(nodes);
                foreach (CustomXMLPart node in nodes)
                {
                    node.Delete();
                }
            }
        }


        /// <summary>
        /// Returns null both when the manager is inactive and when no part has the id; a part that
        /// exists but cannot be read throws through DeserializeQuery.
        /// </summary>
        public ClientQuery GetQuery(string id)
        {
            if (!ActiveState())
            {
                return null;
            }

            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindQueriesById(xmlParts, id);
                comMan.AddRange(nodes);
                var node = nodes.FirstOrDefault();

                return node != null ? DeserializeQuery(node.XML) : null;
            }
        }

        public List<ClientQuery> GetSavedQueries()
        {
            if (!ActiveState())
            {
                return new List<ClientQuery>();
            }
            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var queryXmlParts = GetAllQueryEntries(parts);
                comMan.AddRange(queryXmlParts);

                return DeserializeQueryXml(queryXmlParts);
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates. The ComManager using
        /// block stays open across the yields and is disposed only when enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<QueryDetails> GetQueryDetailsOnly()
        {
            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var queryXmlParts = GetAllQueryEntries(parts);
                comMan.AddRange(queryXmlParts);
                foreach (CustomXMLPart node in queryXmlParts)
                {
                    var part =  GetQueryDetails(node);
                    yield return part;
                }
            }
        }







        /// <summary>
        /// Generic lookup by root name and Id for any data-contract type. It returns default(T),
        /// which is null for classes, when no part matches, and reads only the first match.
        /// </summary>
        public T Get<T>(string id)
        {
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindQueriesById(xmlParts, id, typeof(T));
                var node = nodes.FirstOrDefault();
                return node == null ? default(T) : Deserialize<T>(node.XML);
            }
        }

        /// <summary>
        /// Delete-then-add for the typed store: every part with this id and root name is removed,
        /// then the serialized object is added as a new part.
        /// </summary>
        public void Set<T>(string id, T o) where T : class
        {
            Delete(id, typeof (T));
            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                string xml = (QuerySerializer.Serialize(o));
                parts.Add(xml, Type.Missing);
            }
        }

        public void Delete(string id, Type type)
        {
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindQueriesById(xmlParts, id, type);
                foreach (CustomXMLPart node in nodes)
                {
                    node.Delete();
                }
            }
        }

        /// <summary>
        /// Used to check that an entry exists before rename; the whole entry is returned, not just
        /// its query.
        /// </summary>
        private AtlasQueryEntry? GetQueryEntry(string id)
        {
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var nodes = FindQueriesById(xmlParts, id);
                comMan.AddRange(nodes);
                var node = nodes.FirstOrDefault();

                return node != null ? DeserializeEntry(node.XML) : null;
            }
        }


        /// <summary>
        /// Finds the queries affected, directly or indirectly, by controlName. Each query is linked
        /// to the ids it depends on and to the target of each filter. The graph is then asked which
        /// nodes depend on controlName.
        /// </summary>
        public List<ClientQuery> GetQueriesReferingTo(string controlName)
        {
            if (!ActiveState())
            {
                return new List<ClientQuery>();
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var queryXmlParts = GetAllQueryEntries(parts);
                Graph<StringGraphNode> graph = new Graph<StringGraphNode>();
                var xmlPartLookupById = new Dictionary<string, CustomXMLPart>();

                // Build a dependency graph for the data in the document
                foreach (var cxp in queryXmlParts)
                {
                    // Every part goes to the ComManager as the loop reaches it; a query with no
                    // QueryDetails node or with malformed details makes the whole call throw.
                    comMan.Add(cxp);
                    var details = GetQueryDetails(cxp);
                    var id = details.Id;

                    foreach (var d in details.Dependencies)
                    {
                        graph.DependsOn(id, d.DependsOnQueryId);
                    }

                    foreach (var f in details.Filters)
                    {
                        // The first character of RefersTo is dropped before linking: a RefersTo of
                        // xCtl links the query to Ctl. An empty RefersTo throws from Substring.
                        graph.DependsOn(id, f.RefersTo.Substring(1));
                    }

                    // Dictionary.Add throws ArgumentException on a repeated key, so two query
                    // parts sharing one Id make this call throw.
                    xmlPartLookupById.Add(id, cxp);
                }

                // Query the graph
                var xmlParts =
                    from name in graph.NodesDependingOn(controlName)
                    where !name.Value.Equals(controlName)
                    select (xmlPartLookupById.ContainsKey(name.Value) ? xmlPartLookupById[name.Value] : null)
                    into part
                    where part != null
                    select part;

                // Deserialize
                var queryEntries = xmlParts.ToList();
                // Graph nodes with no query part, such as plain control names, were mapped to null
                // and filtered out, so only stored queries are deserialized; controlName itself is
                // excluded even if it is a query.
                return DeserializeQueryXml(queryEntries);
            }
        }

        /// <summary>
        /// Protected so a derived class can reuse the same source; each call asks the source again
        /// rather than reusing an earlier collection.
        /// </summary>
        protected CustomXMLParts? GetCustomXmlParts()
        {
            return Source.GetCustomXMLParts();
        }








        /// <summary>
        /// Parameters are matched only by root element, and every matched part must deserialize or
        /// the call throws.
        /// </summary>
        public List<DocumentParameter> GetParameters()
        {
            if (!ActiveState())
            {
                return new List<DocumentParameter>();
            }

            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var queryXmlParts = FindXmlParts(parts, "/g:DocumentParameter");
                comMan.AddRange(queryXmlParts);

                return (from p in queryXmlParts
                        select Deserialize<DocumentParameter>(p.XML)).ToList();
            }




        }

        /// <summary>
        /// Matches on the Name element; a null or empty name deletes nothing.
        /// </summary>
        public void DeleteParameter(string? parameterName)
        {
            if (!ActiveState())
            {
                return;
            }

            if (!string.IsNullOrEmpty(parameterName))
            {
                using (var comMan = new ComManager())
                {
                    var xmlParts = comMan.Add(GetCustomXmlParts())!;
                    var parameterNodes = FindXmlParts(xmlParts, string.Format("/g:DocumentParameter[g:Name={0}]", XPathLiteral(parameterName)));
                    foreach (CustomXMLPart part in parameterNodes)
                    {
                        part.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes earlier parameters with the same name first; the new part returned by Add is
        /// also handed to the ComManager.
        /// </summary>
        public void SaveParameter(DocumentParameter parameter)
        {
            if (!ActiveState())
            {
                return;
            }

            DeleteParameter(parameter.Name);

            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                comMan.Add(xmlParts.Add(QuerySerializer.Serialize(parameter), Type.Missing));
            }
        }

        /// <summary>
        /// Loads every parameter and compares names with case-sensitive ordinal string equality;
        /// this returns null when the manager is inactive or no name matches.
        /// </summary>
        public DocumentParameter GetParameter(string? parameterName)
        {
            if (!ActiveState())
            {
                return null;
            }
            var parameters = GetParameters();
            return parameters.FirstOrDefault(p => p.Name.Equals(parameterName));
        }




        /// <summary>
        /// Each AtlasBatchQueryEntry part is read whole and reduced to its BatchTask; a malformed
        /// part throws.
        /// </summary>
        public List<BatchTask> GetBatchTasks()
        {
            if (!ActiveState())
            {
                return new List<BatchTask>();
            }
            using (var comMan = new ComManager())
            {
                var parts = comMan.Add(GetCustomXmlParts())!;
                var batchXmlParts = FindXmlParts(parts, "/g:AtlasBatchQueryEntry");
                comMan.AddRange(batchXmlParts);

                return (from node in batchXmlParts
                        select Deserialize<AtlasBatchQueryEntry>(node.XML))
                    .Select(details => details.BatchTask).ToList();
            }
        }

        /// <summary>
        /// The title acts as the id, matched against g:Id by DeleteBatchTask, so saving a task with
        /// an existing title replaces it.
        /// </summary>
        public void SaveBatchTask(BatchTask task)
        {
            if (!ActiveState())
            {
                return;
            }

            DeleteBatchTask(task.Title);

            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                string xml = QuerySerializer.SaveBatchTask(task);
                comMan.Add(xmlParts.Add(xml, Type.Missing));
            }
        }

        /// <summary>
        /// A null title is searched as empty text rather than skipped.
        /// </summary>
        private void DeleteBatchTask(string? batchTitle)
        {
            using (var comMan = new ComManager())
            {
                var xmlParts = comMan.Add(GetCustomXmlParts())!;
                var parameterNodes = FindXmlParts(xmlParts, string.Format("/g:AtlasBatchQueryEntry[g:Id={0}]", XPathLiteral(batchTitle ?? string.Empty)));
                foreach (CustomXMLPart part in parameterNodes)
                {
                    part.Delete();
                }
            }
        }

        public void DeleteBatchTask(BatchTask task)
        {
            if (!ActiveState())
            {
                return;
            }

            DeleteBatchTask(task.Title);
        }




        /// <summary>
        /// Reads the old entry, deletes it, lets QueryHelper.RenameAndUpdateReference rename the
        /// query, and saves it under the new name. If the entry holds no query, the old part is
        /// still deleted and nothing replaces it.
        /// </summary>
        public void RenameSavedQuery(string? oldName, string? newName)
        {
            if (!ActiveState())
            {
                return;
            }
            var entry = GetQueryEntry(oldName);
            if (entry != null)
            {
                var query = entry.Query;
                DeleteQuery(oldName);
                if (query != null)
                {
                    QueryHelper.RenameAndUpdateReference(query, newName);
                    SaveQuery(newName, query);
                }
            }
        }

        /// <summary>
        /// The formula flag is read from the old details and passed to InternalSaveProject, so a
        /// formula project stays a formula project under its new name. If the entry has no Details,
        /// nothing changes.
        /// </summary>
        public void RenameProjects(string? oldName, string? newName)
        {
            if (!ActiveState())
            {
                return;
            }
            var entry = GetProjectEntry(oldName, null);
            if (entry != null && entry.Details != null)
            {

                DeleteProject(oldName);
                var isFormula = entry.Details.IsFormula();
                InternalSaveProject(newName, entry.Project, isFormula);
            }
        }

        /// <summary>
        /// Query cleanup is delegated to DocumentQueryManagerLogic, which receives this manager.
        /// Then every non-formula project whose id fails isContentExist is deleted; formula
        /// projects are not checked here.
        /// </summary>
        public void RemoveUnusedQueries(Predicate<string> isContentExist)
        {
            var adqm = new DocumentQueryManagerLogic();
            adqm.RemoveUnusedQueries(this, isContentExist);

            foreach (var p in GetProjectNames(false))
            {
                if (!isContentExist(p))
                {
                    DeleteProject(p);
                }
            }
        }


        /// <summary>
        /// Same logging and empty-list fallback as GetProjects, limited to projects saved as
        /// formula projects.
        /// </summary>
        public List<Project> GetFormulaProjects()
        {
            try
            {
                return InternalGetProjects(true);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected exception while getting projects", ex, EventLogEntryType.Error);
                return new List<Project>();
            }
        }

        public void SaveFormulaProject(string id, Project project)
        {
            InternalSaveProject(id, project, true);
        }

        /// <summary>
        /// Returns null when the stored project is not a formula project, even if a project with
        /// this id exists.
        /// </summary>
        public Project GetFormulaProject(string id)
        {
            return InternalGetProject(id, true);
        }
    }
}
