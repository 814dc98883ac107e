/*
 * Runs a query against an OLAP cube and turns the answer into a QueryResult. RunQuery locks the
 * session's ADOMD connection and calls ExtractMeasuresAndDimensionsFromQuery, which uses entity
 * metadata from ServerCache to split the query's output fields into measure and dimension lists.
 * It then builds MDX with MdxGenerator and executes it. If there is any measure field, it reads a
 * flat data reader whose columns are matched to fields by their "Name" attribute; otherwise it
 * reads a cell set and stores member captions per dimension field. The extraction step also writes
 * attributes onto the query's fields and keeps only the deepest queried level of each hierarchy in
 * the dimension list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    /// <summary>
    /// Holds no connection of its own; each call borrows the session's connection through the
    /// service.
    /// </summary>
    public class Reporting : IReporting
    {
        /// <summary>
        /// Used to look up the server session, and through it the open OLAP connection, on each
        /// RunQuery call.
        /// </summary>
        private readonly OLAPService _service;

        /// <summary>
        /// Stores its arguments without checking them; a blank connection string or cube name makes
        /// RunQuery return null instead of failing.
        /// </summary>
        public Reporting(string connectionString, string cubeName, OLAPService service)
        {
            _service = service;
            ConnectionString = connectionString;
            CubeName = cubeName;
        }

        protected string CubeName { get; set; }

        /// <summary>
        /// RunQuery only checks that this is not blank; commands run on the session's connection,
        /// not on one opened from this string.
        /// </summary>
        private string ConnectionString { get; set; }

        #region IReporting Members

        /// <summary>
        /// Returns null when the connection string or cube name is blank. Errors raised after the
        /// MDX is generated are logged and not rethrown, so the caller gets the rows added before
        /// the error, or null if the error came before the result was created.
        /// </summary>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            // The cast requires the session to be an OLAPServerSession; it runs before the lock
            // and outside any try, so a wrong session type propagates to the caller.
            var olapConnection = ((OLAPServerSession) _service.GetServerSession(sessionId)).OLAPConnection;
            // Locking the connection object serializes queries that share one session connection.
            lock (olapConnection)
            {
                IList<FieldOutputField> measureFieldsList;
                IList<FieldOutputField> dimensionFieldsList;
                QueryResult queryResult = null;

                // Fill measure and dimension fields
                ExtractMeasuresAndDimensionsFromQuery(query, out measureFieldsList, out dimensionFieldsList);

                if (!string.IsNullOrWhiteSpace(ConnectionString) && !string.IsNullOrWhiteSpace(CubeName))
                {
                    // Generate MDX
                    string mdx = MdxGenerator.Generate(CubeName, query, measureFieldsList, dimensionFieldsList);

                    // Create command
                    try
                    {
                        var adomdCommand = new AdomdCommand(mdx, olapConnection);
                        queryResult = new QueryResult(query);

                        string rowCountString;
                        // A missing or non-numeric RowCount attribute leaves rowCount at 0, which
                        // both row loops below treat as no limit.
                        query.Attributes.TryGetValue(AtlasQueryAttributeName.RowCount, out rowCountString);
                        int rowCount;
                        int.TryParse(rowCountString, out rowCount);

                        int i = 0;
                        // Any measure field in the query selects the flat reader path;
                        // dimension-only queries go through a cell set instead.
                        if (measureFieldsList.Count > 0)
                        {
                            // Measure only query
                            using (AdomdDataReader r = adomdCommand.ExecuteReader())
                            {
                                try
                                {
                                    DataTable schemaTable = r.GetSchemaTable();
                                    // Maps a schema row index, which is also the reader column
                                    // ordinal, to the key of the output field it fills; columns
                                    // with no matching field get no entry and their values are
                                    // dropped.
                                    var columnFieldDic = new Dictionary<int, string>();

                                    // Find column schema
                                    for (int j = 0; j < schemaTable.Rows.Count; j++)
                                    {
                                        // Measure column names are compared as they are; other
                                        // column names lose their last 17 characters before the
                                        // comparison.
                                        int adjustLength = schemaTable.Rows[j].ItemArray[0].ToString().StartsWith("[Measures]")
                                            ? 0
                                            : 17;

                                        string columnLevelName =
                                            schemaTable.Rows[j].ItemArray[0].ToString().Substring(0, schemaTable.Rows[j].ItemArray[0].ToString().Length - adjustLength);

                                        // Searches the output fields of every data source; when
                                        // nothing matches, FirstOrDefault yields a default pair
                                        // whose Value is null, which the check below filters out.
                                        var outputField =
                                            query.DataSourcesList.SelectMany(ds => ds.OutputFields)
                                                .Where(
                                                    pair =>
                                                        (pair.Value)
                                                            .Attributes["Name"].Equals(
                                                                columnLevelName)).FirstOrDefault().Value;

                                        if (outputField != null)
                                        {
                                            columnFieldDic.Add(j, outputField.Key);
                                        }
                                    }

                                    // Populate result
                                    while ((rowCount > 0 && i < rowCount || rowCount == 0) && r.Read())
                                    {
                                        queryResult.Next();

                                        for (int j = 0; j < r.FieldCount; j++)
                                        {
                                            var value = ((r[j] ?? r[j]));

                                            if (columnFieldDic.ContainsKey(j))
                                            {
                                                queryResult.Add(columnFieldDic[j], value);
                                            }
                                        }

                                        // i counts rows read, so with rowCount 10 the loop
                                        // condition stops after the tenth row; with 0 it reads
                                        // until the reader is exhausted.
                                        i++;
                                    }
                                }
                                catch (AdomdConnectionException ex)
                                {
                                    // Read errors are logged and swallowed, so the caller receives
                                    // the rows completed before the failure.
                                    AtlasEventLog.Write(ex.Message, ex, EventLogEntryType.Error);
                                }
                                catch (Exception ex)
                                {
                                    AtlasEventLog.Write(ex.Message, ex, EventLogEntryType.Error);
                                }
                            }
                        }
                        else
                        {
                            // Without measures the MDX yields a cell set; only axis members are
                            // read here, never cell values.
                            CellSet cellSet = adomdCommand.ExecuteCellSet();

                            // Columns only/Rows only
                            if (cellSet.Axes.Count == 1)
                            {
                                if (cellSet.Axes[0].Positions.Count > 0)
                                {
                                    int j = 0;

                                    // Each position on the single axis becomes one result row
                                    // holding one caption per member.
                                    foreach (Position position in cellSet.Axes[0].Positions)
                                    {
                                        queryResult.Next();

                                        foreach (Member member in position.Members)
                                        {
                                            // Get FieldOutputField to retrieve dsName and fieldName
                                            FieldOutputField outputField =
                                                dimensionFieldsList.Where(
                                                    r => (r).Attributes["Name"].Equals(member.LevelName)).FirstOrDefault();

                                            // Stores the member's caption, not its unique name,
                                            // under the field whose Name matches the member's
                                            // level name; a level with no matching field leaves
                                            // outputField null, and the resulting exception ends
                                            // the query through the outer catch.
                                            queryResult.Add(outputField.Key, member.Caption);
                                        }
                                        j++;
                                    }
                                }
                            }
                            else
                            {
                                // Columns and Rows
                                foreach (Position rPosition in cellSet.Axes[1].Positions)
                                {
                                    // Only the row axis (index 1) is walked; its positions become
                                    // result rows and the column axis is not read here.
                                    if (rowCount > 0 && i > rowCount)
                                    {
                                        break;
                                    }

                                    i++;

                                    queryResult.Next();
                                    int j = 0;

                                    foreach (Member member in rPosition.Members)
                                    {
                                        // Get FieldOutputField to retrieve dsName and fieldName
                                        FieldOutputField outputField =
                                            dimensionFieldsList.Where(
                                                r => (r).Attributes["Name"].Equals(member.LevelName)).FirstOrDefault();

                                        // Each member of a row position adds one caption, so a row
                                        // crossing two dimension levels fills two fields.
                                        queryResult.Add(outputField.Key, member.Caption);
                                        j++;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs errors from command creation and execution; queryResult stays null
                        // if the failure came before it was assigned.
                        AtlasEventLog.Write(ex.Message, ex, EventLogEntryType.Error);
                    }
                }

                return queryResult;
            }
        }

        /// <summary>
        /// Adds the member's caption, then recurses to its parent, stopping at level depth 0 or at
        /// the first level that has no matching dimension field.
        /// </summary>
        private void populateParentHierarchyResult(QueryResult queryResult, IList<FieldOutputField> dimensionFieldsList, Member member)
        {
            if (member.LevelDepth > 0)
            {
                // Get FieldOutputField to retrieve dsName and fieldName
                FieldOutputField outputField =
                    dimensionFieldsList.Where(r => (r).Attributes["Name"].Equals(member.LevelName)).FirstOrDefault();

                if (outputField != null)
                {
                    queryResult.Add(outputField.Key, member.Caption);

                    populateParentHierarchyResult(queryResult, dimensionFieldsList, member.Parent);
                }
            }
        }

        /// <summary>
        /// Mutates the query: each matched output and range field gains a Name attribute and, for
        /// dimensions, parent level and hierarchy attributes copied from the cached entity. Fields
        /// whose data source or name is not found in the cache join neither list.
        /// </summary>
        public static void ExtractMeasuresAndDimensionsFromQuery(IServerQuery query, out IList<FieldOutputField> measureFieldsList, out IList<FieldOutputField> dimensionFieldsList)
        {
            Dictionary<string, Entity> entityDict = new Dictionary<string, Entity>();

            // Fill entity dictionary based of datasource list
            foreach (var dataSource in query.DataSourcesList)
            {
                Entity entity;
                // Read under the lock Metadata rebuilds the cache in, so a refresh is not seen half done.
                lock (ServerCache.Instance)
                {
                    entity = ServerCache.Instance.GetEntity(dataSource.Name);
                }

                if (entity != null)
                {
                    // Keyed by "Table." plus the data source name, which the lookups below rebuild
                    // (the cached entity's own Key carries its CompositeDataSource type); two data
                    // sources with the same name make Add throw.
                    entityDict.Add(string.Format("Table.{0}", dataSource.Name), entity);
                }
            }

            // Save query output fields in correct group
            measureFieldsList = new List<FieldOutputField>();
            dimensionFieldsList = new List<FieldOutputField>();

            // Flattens the output fields of all data sources; each field's DsName then selects its
            // entity from the dictionary.
            var outputFieldsList = query.DataSourcesList.SelectMany(r=>r.OutputFields.Values).ToList();

            // Process all output fields
            foreach (var field in outputFieldsList)
            {
                if (entityDict.ContainsKey(string.Format("Table.{0}", field.DsName)) &&
                    entityDict[string.Format("Table.{0}", field.DsName)].Fields.ContainsKey(field.Name))
                {
                    // Find field info based of entity query entity retrieved earlier
                    EntityField entityField = entityDict[string.Format("Table.{0}", field.DsName)].Fields[field.Name];
                    // This copied Name is what RunQuery later matches against reader column names
                    // and member level names.
                    field.Attributes.Add("Name", entityField.Attributes["Name"]);

                    // A missing IsMeasureField means a dimension; a present value that is not
                    // true/false text makes bool.Parse throw out of this method.
                    if (entityField.Attributes.ContainsKey(Constants.FieldAttributeName.IS_MEASURE_FIELD) && bool.Parse(entityField.Attributes[Constants.FieldAttributeName.IS_MEASURE_FIELD]))
                    {
                        // Add to measure group
                        measureFieldsList.Add(field);
                    }
                    else
                    {
                        // Add to dimension group
                        field.Attributes.Add("ParentLevelUniqueName", entityField.Attributes["ParentLevelUniqueName"]);

                        // Both attributes are needed because the pruning step groups by
                        // ParentHierarchy and sorts by HierarchyLevel; fields lacking either are
                        // never pruned.
                        if (entityField.Attributes.ContainsKey("ParentHierarchy") &&
                            entityField.Attributes.ContainsKey("HierarchyLevel"))
                        {
                            field.Attributes.Add("ParentHierarchy", entityField.Attributes["ParentHierarchy"]);
                            field.Attributes.Add("HierarchyLevel",
                                entityField.Attributes["HierarchyLevel"]);
                        }

                        dimensionFieldsList.Add(field);
                    }
                }
            }

            // Process all range fields
            var rangeFieldsList = query.DataSourcesList.SelectMany(r => r.RangeFields.Values).ToList();

            // Range fields get the same attribute copying but are added to neither list.
            foreach (var rangeField in rangeFieldsList)
            {
                if (entityDict.ContainsKey(string.Format("Table.{0}", rangeField.DsName)) && entityDict[string.Format("Table.{0}", rangeField.DsName)].Fields.ContainsKey(rangeField.Name))
                {
                    // Find field info based of entity query entity retrieved earlier
                    EntityField entityField = entityDict[string.Format("Table.{0}", rangeField.DsName)].Fields[rangeField.Name];
                    rangeField.Attributes.Add("Name", entityField.Attributes["Name"]);

                    if (!entityField.Attributes.ContainsKey(Constants.FieldAttributeName.IS_MEASURE_FIELD) || !bool.Parse(entityField.Attributes[Constants.FieldAttributeName.IS_MEASURE_FIELD]))
                    {
                        rangeField.Attributes.Add("ParentLevelUniqueName", entityField.Attributes["ParentLevelUniqueName"]);
                    }

                    // Unlike the output field case, only HierarchyLevel is tested before both
                    // hierarchy attributes are copied.
                    if (entityField.Attributes.ContainsKey("HierarchyLevel"))
                    {
                        rangeField.Attributes.Add("ParentHierarchy", entityField.Attributes["ParentHierarchy"]);
                        rangeField.Attributes.Add("HierarchyLevel",
                            entityField.Attributes["HierarchyLevel"]);
                    }
                }
            }

            // Runs after all dimensions are collected, so every queried level of a hierarchy is
            // present when its group is pruned.
            removeParentHierarchyFieldFromDimensionList(ref dimensionFieldsList);
        }

        /// <summary>
        /// Groups dimension fields by ParentHierarchy and, for any hierarchy with more than one
        /// level in the query, keeps only the field with the highest HierarchyLevel.
        /// </summary>
        private static void removeParentHierarchyFieldFromDimensionList(ref IList<FieldOutputField> dimensionFieldsList)
        {
            var hierarchyFields = new Dictionary<string, List<FieldOutputField>>();

            foreach (var field in dimensionFieldsList)
            {
                // Check if field has a hierarchy level 
                if (field.Attributes.ContainsKey("HierarchyLevel") && field.Attributes.ContainsKey("ParentHierarchy"))
                {
                    if (hierarchyFields.ContainsKey(field.Attributes["ParentHierarchy"]))
                    {

                        hierarchyFields[field.Attributes["ParentHierarchy"]].Add(field);
                    }
                    else
                    {
                        hierarchyFields.Add(field.Attributes["ParentHierarchy"], new List<FieldOutputField>() { field });

                    }
                }
            }

            foreach (var field in hierarchyFields)
            {
                // Check if field has multiple children
                if (field.Value.Count > 1)
                {
                    // Order field by Hierarchy Level
                    field.Value.Sort(compareFieldHierarchyLevel);

                    // Remove root level items
                    int idx = field.Value.Count - 1;
                    // Example: levels 1, 2 and 3 sort ascending and idx runs 2, 1, 0, so levels 1
                    // and 2 are removed and level 3 stays.
                    foreach (var item in field.Value)
                    {
                        if (idx > 0)
                        {
                            // Removal changes the caller's dimension list in place; the group list
                            // being iterated is not changed.
                            dimensionFieldsList.Remove(item);
                        }

                        idx--;
                    }
                }
            }
        }

        /// <summary>
        /// Compares levels as 16-bit integers, so level 10 sorts after 9 rather than before it as
        /// text would; values that are not integers in that range throw.
        /// </summary>
        private static int compareFieldHierarchyLevel(FieldOutputField x, FieldOutputField y)
        {
            return
                Convert.ToInt16(x.Attributes["HierarchyLevel"])
                    .CompareTo(Convert.ToInt16(y.Attributes["HierarchyLevel"]));
        }
        #endregion
    }
}
