/*
 * Holds the tree behind a journal upload designer: a title node, a header node bound to the
 * query's journal header data source, a lines node bound to its primary data source, and a column
 * node for multi-column fields that joins the root only while it has children. QueryUpdated loads
 * a query into this tree, adding one UploadColumnNode per saved column under the node whose data
 * source tree holds the column's data source key. BuildHierarchy then moves multi-column nodes out
 * of the lines and into the column node. UpdateQuery writes the tree back as header columns, line
 * columns and query attributes. Each multi-column node is expanded into NumColumns saved columns.
 * QueryUpdated must run before UpdateQuery or the parent lookups, because they need both data
 * sources set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.ComponentModel;
using Type=CyriRen.Atlas40.AtlasCommon.Type;
using AxType = CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class JournalUploadDesignModel : UploadDesignModelBase
    {
        /// <summary>
        /// Holds multi-column fields; it is created here but only attached to the root by
        /// BuildHierarchy, and only when it has children.
        /// </summary>
        private readonly UploadColumnDetailsNode _columnNode;
        private readonly UploadTitleNode _titleNode;
        private readonly JournalHeaderUploadNode _journalHeaderNode;
        private readonly JournalLinesUploadNode _journalLinesNode;

        /// <summary>
        /// The column node is not added to the root here; setting UploadType at the end pushes the
        /// query types into all four nodes and refreshes the view.
        /// </summary>
        public JournalUploadDesignModel(ClientServiceResilientProxy client)
        {
            _client = client;
            _columnNode = new UploadColumnDetailsNode {IsExpanded=true};
            _titleNode = new UploadTitleNode {IsExpanded=true};
            _journalHeaderNode = new JournalHeaderUploadNode {IsExpanded = true };
            _journalLinesNode = new JournalLinesUploadNode { IsExpanded = true };
            this._rootNode.AddChild(_titleNode);
            this._rootNode.AddChild(_journalHeaderNode);
            this._rootNode.AddChild(_journalLinesNode);

            this.UploadType = QueryType.JournalUploadTemplate;
        }

        public override QueryType UploadType
        {
            get
            {
                return _uploadType;
            }
            set
            {
                _uploadType = value;
                _titleNode.QueryType = value;
                // Header and lines get fixed query types whatever value is set; only the title and
                // column nodes follow the value.
                _journalHeaderNode.QueryType = QueryType.JournalUploadTemplate;
                _journalLinesNode.QueryType = QueryType.ExcelUploadTemplate;
                _columnNode.QueryType = value;
                // Notification and refresh run after every node has its new type, so listeners see
                // a consistent tree.
                NotifyPropertyChanged("UploadType");
                NotifyQueryTypeChanged(value);
                RefreshView();
            }
        }

        public override int NumColumns
        {
            get { return _numColumns; }
            // The count is forwarded to the column node, and UpdateQuery writes that many saved
            // columns for each multi-column field.
            set
            {
                _numColumns = value;
                _columnNode.NumColumns = _numColumns;
            }
        }

        /// <summary>
        /// Set from the query only when the saved return field key matches a header column; written
        /// back to the query or removed from it by UpdateQuery.
        /// </summary>
        public string ReturnField { get; set; }
        public string ReturnFieldLocation { get; set; }


        /// <summary>
        /// Loads a saved query: binds both data sources, adds the company node, loads saved or AOT
        /// columns, normalises the tree, then reads back return field and post-method attributes.
        /// </summary>
        public override void QueryUpdated(Type.Query query, QueryType uploadType)
        {
            _query = query;
            _connectionName = query.DataConnection.Name;
            QueryType queryType = uploadType;
            // Clearing the selection first means AddSelectedField treats every column of the new
            // query as new instead of matching nodes left from a previous query.
            SelectedFields.Clear();

            bool journalHeaderDSExist = false;
            bool journalLinesDSExist = false;

            DataSource journalHeaderDataSource = query.JournalHeaderDataSource;
            if(journalHeaderDataSource!=null)
            {
                // The header node is bound before both existence checks, so a query that has a
                // header but no lines still rebinds the header before it throws.
                _journalHeaderNode.SetDataSource(journalHeaderDataSource);
                _journalHeaderNode.QueryType = QueryType.JournalUploadTemplate;
                _journalHeaderNode.Items.Clear();
                journalHeaderDSExist = true;
            }
            DataSource primaryDS = query.PrimaryDataSource;
            if(primaryDS!=null)
            {
                _journalLinesNode.SetDataSource(primaryDS);
                _journalLinesNode.QueryType = QueryType.ExcelUploadTemplate;
                _journalLinesNode.Items.Clear();  
                journalLinesDSExist = true;
            }
            if (!journalHeaderDSExist)
            {
                throw new ApplicationException("Header datasource not specified");
            }
            if (!journalLinesDSExist)
            {
                throw new ApplicationException("Line datasource not specified");
            }
            // The shared _dataSource used by the base model is the header, not the lines.
            _dataSource = journalHeaderDataSource;
           
            _titleNode.SetDataSource(journalHeaderDataSource);
            _columnNode.Items.Clear();

            Instructions = UploadDesignerUtility.GetInstructions(query);
            IsBypassValidation = false;
            string strBypassValidation;
            // The attribute text must parse as a boolean ("True" or "False", any case), or
            // bool.Parse throws; UpdateQuery writes it back with bool.ToString.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.IGNORE_VALIDATION,
                                             out strBypassValidation))
                IsBypassValidation = bool.Parse(strBypassValidation);

            // Reset so that only multi-column fields loaded below can raise the count; with none,
            // it stays 0 and UpdateQuery writes no extra copies.
            NumColumns = 0;
            // A company node exists only when the header's AOT entry has a DataAreaId field;
            // otherwise _companyNode stays null and every company check later is skipped.
            AxType.Aot aot = _client.AotByName(query.DataConnection.Name, journalHeaderDataSource.Name);
            AxType.AxField companyField;
            if (aot.Fields.TryGetValue("DataAreaId", out companyField))
            {
                string label = companyField.Attributes["Label"];
                string defaultCompany;
                // Here DefaultCompany wins only when the attribute is missing; LoadQuery
                // recomputes the value and also falls back to Company when DefaultCompany is
                // empty.
                if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.DefaultCompany, out defaultCompany))
                {
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.Company, out defaultCompany);
                }
                // The company node is added before LoadQuery, so it comes ahead of the saved
                // columns in the add order; MoveFieldUp keeps index 0 for it.
                _companyNode = AddSelectedField(
                   new Type.Column(new FieldOutputField(defaultCompany, "DataAreaId", label, journalHeaderDataSource, "String"), 0)
                   , _dataSource);
            }
            else
            {
                _companyNode = null;
            }

            // Get the query spec for load
            LoadQuery(query, queryType);

            // Runs after loading so multi-column nodes that landed under the lines move into the
            // column node before the header columns are read.
            this.BuildHierarchy();

            //insert return field
            UpdateReturnField(query, GetHeaderColumns());
            //Insert Method calls
            string success;
            // A missing attribute leaves the out value null, so a query without post methods
            // clears any earlier SuccessMethodCall or FailureMethodCall.
            query.Attributes.TryGetValue(AtlasQueryAttributeName.PostMethod, out success);
            string failure;
            query.Attributes.TryGetValue(AtlasQueryAttributeName.PostErrorMethod, out failure);
            SuccessMethodCall = success;
            FailureMethodCall = failure;
        }

        /// <summary>
        /// Keeps the saved return field only if its key equals the key of a header column; a key
        /// found only among the line columns is dropped to null.
        /// </summary>
        private void UpdateReturnField(Query query, List<UploadColumnNode> existingColumns)
        {
            string indexField;
            // When the attribute is absent, ReturnField keeps whatever value it already had.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnField, out indexField))
            {
                bool existInHeader = false;
                //Check to see if it exist in the existing Header Columns
                try
                {
                    if (existingColumns != null)
                    {
                        foreach (UploadColumnNode column in existingColumns)
                        {
                            if (UploadDesignerUtility.GetFieldKeyFromColumn(column.Column).Equals(indexField))
                            {
                                existInHeader = true;
                                break;

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while comparing keys is logged, not raised; ReturnField then holds
                    // the key only if a match was found before the exception.
                    AtlasEventLog.Write("Failed to set return field for journal template. ", ex);
                }

                ReturnField = existInHeader ? indexField : null;
            }
            string indexFieldLocation;
            // As with ReturnField, a missing attribute leaves the earlier location in place.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnIndexFieldLocation, out indexFieldLocation))
            {
                ReturnFieldLocation = indexFieldLocation;
            }

        }

        /// <summary>
        /// Load the existing query spec to the journal upload designer
        /// </summary>
        /// <param name="query"></param>
        /// <param name="uploadType"></param>
        private void LoadQuery(Type.Query query, QueryType uploadType)
        {
            
            // Setting UploadType here reassigns the node query types and triggers a view refresh
            // before any column is added.
            UploadType = uploadType;

            string title;
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out title))
                _titleNode.Title = title;

            if (_companyNode != null)
            {
                string company;
                // An empty DefaultCompany counts as missing, so the value falls back to the
                // Company attribute; if neither exists, the default becomes null.
                if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.DefaultCompany, out company) || string.IsNullOrEmpty(company))
                {
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.Company, out company);
                }
                _companyNode.ColumnProperties.DefaultValue = company;
            }

            //Load Header and Line
            List<DataSource> ls = new List<DataSource>()
                                    {
                                        query.JournalHeaderDataSource,query.PrimaryDataSource
                                    };

            // Position i of this list pairs with position i of the data source list: index 0 is
            // the header with its header columns, index 1 is the lines with the primary columns.
            List<List<Type.Column>> columnList = new List<List<Type.Column>>()
                                                   {
                                                       query.JournalHeaderColumns,query.Columns
                                                   };

            for (int i = 0; i < ls.Count;i++ )
            {
                var dataSource = ls[i];
                List<Type.Column> columns = columnList[i];
                // The AOT is fetched on every pass even when saved columns exist, because
                // GetColumnsFromAOT needs it only for a pass with no saved columns.
                AxType.Aot aot = _client.AotByName(query.DataConnection.Name, dataSource.Name);
                List<Type.Column> selectedColumns;
                // Each pass tests its own saved columns. When a pass has none, it is filled from
                // its AOT columns.
                if (columns == null || columns.Count == 0)
                    selectedColumns = GetColumnsFromAOT(aot, dataSource);
                else
                    selectedColumns = columns;
                foreach (var selectedColumn in selectedColumns)
                {
                    // The column's data source is searched only inside the tree of this pass, so a
                    // header column whose key lives only under the lines data source is not found.
                    DataSource clientdataSource = FindDataSource(UploadDesignerUtility.GetFieldFromColumn(selectedColumn).DataSourceKey, dataSource);
                    if (clientdataSource == null)
                        throw new Exception(string.Format("Column's ({0}) datasource({1}) is null"
                                                          , UploadDesignerUtility.GetFieldKeyFromColumn(selectedColumn)
                                                          , UploadDesignerUtility.GetFieldFromColumn(selectedColumn).DataSourceKey));
                    // Repeated columns that are multi-column add a default value to the existing
                    // node instead of a second node.
                    AddSelectedField(selectedColumn, clientdataSource);
                }
            }
        }

        /// <summary>
        /// Depth-first search from dataSource through ChildDataSources, testing each node before
        /// its children; it returns the first data source whose key matches, or null when no node
        /// in the tree has that key.
        /// </summary>
        private static DataSource FindDataSource(string dataSourceKey, DataSource dataSource)
        {
            DataSource returnDataSource = null;
            if (dataSource.Key.Equals(dataSourceKey))
                returnDataSource = dataSource;
            else
            {
                foreach (var childDataSource in dataSource.ChildDataSources.Values)
                {
                    returnDataSource = FindDataSource(dataSourceKey, childDataSource);
                    if (returnDataSource != null)
                        break;
                }
            }
            return returnDataSource;
        }

        /// <summary>
        /// Makes one details node match selectedColumns: existing nodes with no equal column are
        /// removed, equal ones are kept, and any leftover columns are added. For example, existing
        /// A,B with selected B,C removes A, keeps B and adds C. The caller's list is changed:
        /// matched columns are taken out of it.
        /// </summary>
        public override void UpdateSelectedFields(List<Type.Column> selectedColumns, UploadNodeDataModel selectedRootNode)
        {
            var removeNodes = new List<UploadColumnNode>();

            // When a column node is given instead of a details node, its parent is resolved from
            // the column's data source key.
            UploadDetailsNode selectedParent = selectedRootNode as UploadDetailsNode;
            if (selectedParent == null)
                selectedParent = (UploadDetailsNode)GetParentNodeByColumn(((UploadColumnNode)selectedRootNode).Column);

            foreach (UploadColumnNode node in selectedParent.Items)
            {
                // The company node is never diffed, so it survives even when selectedColumns lacks
                // it.
                if (node == _companyNode) continue;
                Type.Column match = null;
                foreach (var column in selectedColumns)
                {
                    if (UploadDesignerUtility.AreColumnsEqual(node.Column, column))
                    {
                        match = column;
                        break;
                    }
                }

                if (match != null)
                {
                    // Removing the match stops one selected column from matching a second node and
                    // leaves only the columns still to be added.
                    selectedColumns.Remove(match);
                    continue;
                }

                removeNodes.Add(node);
            }


            // Removal waits until the scan of selectedParent.Items ends, because
            // RemoveSelectedField can take nodes out of that same parent.
            foreach (var node in removeNodes)
            {
                // The field is dropped from its data source's output fields as well as from the
                // tree.
                node.DataSource.OutputFields.Remove(node.Column.FieldKey);
                RemoveSelectedField(node);
            }

            foreach (var node in selectedColumns)
            {
                // New nodes use the data source stored on the column's field, not selectedParent's
                // data source.
                AddSelectedField(node, UploadDesignerUtility.GetFieldFromColumn(node).DataSource);
            }
        }

        /// <summary>
        /// Add a field to the selected fields list and update the UI
        /// </summary>
        /// <param name="column"></param>
        /// <param name="dataSource"></param>
        public override UploadColumnNode AddSelectedField(Type.Column column, DataSource dataSource)
        {

            // Find existing matching column
            var uploadColumnNode = SelectedFields.Find(item => item.IsEqual(column));
            // A new node is subscribed to OnSystemNameChange and added to SelectedFields;
            // RemoveSelectedField undoes both.
            if (uploadColumnNode == null)
            {
                uploadColumnNode = new UploadColumnNode(column, dataSource, ConnectionName);
                uploadColumnNode.IsShowSystemName = IsShowSystemName;
                this.OnSystemNameChange += uploadColumnNode.OnSystemNameChange;
                SelectedFields.Add(uploadColumnNode);

                // Add new node
                var p = GetParentNodeByColumn(column);

                //Check if column is multicolumn
                if (UploadDesignerUtility.GetIsMultiColumn(column))
                {

                    uploadColumnNode.ColumnProperties.IsMultiColumns = true;
                    // Each new multi-column field sets NumColumns from its own column, so when
                    // several are loaded the last one's count wins.
                    this.NumColumns = UploadDesignerUtility.GetNumColumns(column);
                    // Multi-column nodes go straight to the column node, and the parent found
                    // above is not used.
                    _columnNode.AddChild(uploadColumnNode);

                }
                else
                {
                    p.AddChild(uploadColumnNode);
                }
            }
            else if (UploadDesignerUtility.GetIsMultiColumn(column))
            {
                // A repeat of an existing multi-column field stores its default value, or an empty
                // string, in MultiColumnValues. UpdateQuery reads these back in order as the
                // defaults of copies 1 to NumColumns-1, so arrival order decides which copy gets
                // which value.
                UploadDesignerUtility.UploadDefaultValueSource sourceType;
                string defaultValue = UploadDesignerUtility.GetDefaultValue(column, out sourceType) ?? String.Empty;
                uploadColumnNode.MultiColumnValues.Add(defaultValue);
            }

            return uploadColumnNode;
        }

        /// <summary>
        /// Picks the header or lines node for a column. The data source key is tested against the
        /// header tree first, so a key present in both trees maps to the header. If neither tree
        /// has it, the existing children are searched with IsEqual. Both nodes need their data
        /// sources bound, as QueryUpdated does.
        /// </summary>
        private UploadNodeDataModel GetParentNodeByColumn(Type.Column column)
        {
            FieldOutputField field = UploadDesignerUtility.GetFieldFromColumn(column);
            string key = field .DataSourceKey;
            UploadNodeDataModel parentNode = null;
            if (DataSourceContainsKey(_journalHeaderNode.DataSource, key))
                parentNode = _journalHeaderNode;
            else if (DataSourceContainsKey(_journalLinesNode.DataSource, key))
                parentNode = _journalLinesNode;

            if (parentNode == null)
            {
                if(_journalHeaderNode.Items.Where(i => i is UploadColumnNode).Cast<UploadColumnNode>().Any(c => c.IsEqual(column)))
                    parentNode = _journalHeaderNode;
                else if(_journalLinesNode.Items.Where(i => i is UploadColumnNode).Cast<UploadColumnNode>().Any(c => c.IsEqual(column)))
                    parentNode = _journalLinesNode;
            }

            // A column that fits neither node is logged and null is returned to the caller.
            if (parentNode == null)
                AtlasEventLog.Write(string.Format("Unable to determine if Column '{0}' is in the header or lines", UploadDesignerUtility.GetFieldKeyFromColumn(column)));
            return parentNode;
        }

        /// <summary>
        /// Same depth-first walk as FindDataSource, returning only whether any data source in the
        /// tree has the key.
        /// </summary>
        private static bool DataSourceContainsKey(DataSource dataSource,string dsKey)
        {
            bool containsKey = false;
            if (dataSource.Key.Equals(dsKey))
                containsKey = true;
            else
            {
                foreach (var childNode in dataSource.ChildDataSources.Values)
            {
                    containsKey = DataSourceContainsKey(childNode, dsKey);
                    if (containsKey)
                        break;
                }
            }
            return containsKey;
        }

        /// <summary>
        /// Remove a field from the selected fields list and update the UI
        /// </summary>
        /// <param name="node"></param>
        public override void RemoveSelectedField(UploadColumnNode node)
        {
            // The company node cannot be removed this way; a call with it does nothing.
            if (node != _companyNode)
            {
                this.OnSystemNameChange -= node.OnSystemNameChange;
                this.SelectedFields.Remove(node);
                // Multi-column nodes sit in the column node, so their removal skips the parent
                // lookup.
                if (node.ColumnProperties.IsMultiColumns)
                {
                    _columnNode.RemoveChild(node);
                }
                else
                {
                    var p = GetParentNodeByColumn(node.Column);
                    p.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Save off the current designer state in the query
        /// </summary>
        /// <param name="query"></param>
        public override void UpdateQuery(Type.Query query)
        {

            // Both data sources must have been bound by QueryUpdated before saving.
            if (_journalHeaderNode != null && _journalHeaderNode.DataSource == null)
                throw new InvalidDataException("Journal header node has not been set");
            if (_journalLinesNode != null && _journalLinesNode.DataSource == null)
                throw new InvalidDataException("Journal lines node has not been set");
            var headerColumns = new List<Type.Column>();
            var lineColumns = new List<Type.Column>();

            // Normalising first puts every multi-column node in the column node, so the loops
            // below put each node in the correct column list.
            BuildHierarchy();

            //Update the index field
            if (!String.IsNullOrEmpty(ReturnField))
                query.Attributes[AtlasQueryAttributeName.ReturnField] = ReturnField;
            else
                query.Attributes.Remove(AtlasQueryAttributeName.ReturnField);

            if (!String.IsNullOrEmpty(ReturnFieldLocation))
                query.Attributes[AtlasQueryAttributeName.ReturnIndexFieldLocation] = ReturnFieldLocation;
            else
                query.Attributes.Remove(AtlasQueryAttributeName.ReturnIndexFieldLocation);

            // The title is always written, even when null.
            query.Attributes[AtlasQueryAttributeName.ReportTitle] = _titleNode.Title;

            string sCompany;
            // Both company attributes are cleared first, so only one of them survives. A value
            // such as "=X" is stored as DefaultCompany and "X" as Company; an empty value leaves
            // both removed.
            if (_companyNode != null)
            {
                query.Attributes.Remove(AtlasQueryAttributeName.Company);
                query.Attributes.Remove(AtlasQueryAttributeName.DefaultCompany);
                if (_companyNode.ColumnProperties != null)
                {
                    sCompany = _companyNode.ColumnProperties.DefaultValue;
                    if (!String.IsNullOrEmpty(sCompany))
                    {
                        if (sCompany.StartsWith("="))
                        {
                            query.Attributes[AtlasQueryAttributeName.DefaultCompany] = sCompany;
                        }
                        else
                        {
                            query.Attributes[AtlasQueryAttributeName.Company] = sCompany;
                        }
                    }
                }
                else
                {
                    // A company node without column properties cannot be saved and stops the whole
                    // update.
                    throw new Exception("Journal Company node column properties is null");
                }
            }

            // Post methods are removed and then rewritten only when set, so clearing a method in
            // the designer clears it in the query.
            query.Attributes.Remove(AtlasQueryAttributeName.PostMethod);
            if (!String.IsNullOrEmpty(SuccessMethodCall))
                query.Attributes[AtlasQueryAttributeName.PostMethod] = SuccessMethodCall;
            query.Attributes.Remove(AtlasQueryAttributeName.PostErrorMethod);
            if (!String.IsNullOrEmpty(FailureMethodCall))
                query.Attributes[AtlasQueryAttributeName.PostErrorMethod] = FailureMethodCall;

            //Take the items of header and lines and add to header columns and lines
            foreach (UploadColumnNode columnNode in _journalHeaderNode.Items)
            {
                // The company node is saved only through the company attributes above, never as a
                // header or line column.
                if (columnNode == _companyNode)
                    continue;
                var fieldOutputField = UploadDesignerUtility.GetFieldFromColumn(columnNode.Column);
                // Each saved column is rebuilt from the node's field with the node's current
                // properties applied, rather than reusing the loaded column object.
                Type.Column column = new Type.Column(fieldOutputField, 0);
                columnNode.ColumnProperties.UpdateColumn(column);
                headerColumns.Add(column); 
            }

            query.JournalHeaderColumns = headerColumns;

            foreach (UploadColumnNode columnNode in _journalLinesNode.Items)
            {
                if (columnNode == _companyNode)
                    continue;
                var fieldOutputField = UploadDesignerUtility.GetFieldFromColumn(columnNode.Column);
                Type.Column column = new Type.Column(fieldOutputField, 0);
                columnNode.ColumnProperties.UpdateColumn(column);
                lineColumns.Add(column);
            }

            // Multi-column fields are appended after all plain line columns, each expanded into
            // NumColumns saved columns.
            foreach (UploadColumnNode columnNode in _columnNode.Items)
            {
                var fieldOutputField = UploadDesignerUtility.GetFieldFromColumn(columnNode.Column);
                Type.Column column = new Type.Column(fieldOutputField, 0);
                columnNode.ColumnProperties.UpdateColumn(column);
                // Only the first copy carries the multi-column setting with the count; the others
                // are marked IsInMultiColumnGroup.
                UploadDesignerUtility.SetMultiColumn(column, true, NumColumns);
                lineColumns.Add(column);
                // With NumColumns = 3 and MultiColumnValues = ["a"], this writes the main column,
                // copy 1 with default "a" and copy 2 with no default. With NumColumns of 0 or 1,
                // only the main column is written.
                for (int multiIndex = 1; multiIndex < NumColumns; ++multiIndex)
                {
                    column = new Type.Column(fieldOutputField, 0);
                    column.Attributes[ColumnAttributes.IsInMultiColumnGroup] = bool.TrueString;
                    lineColumns.Add(column);

                    string defaultValue = null;
                    // Missing or empty stored values leave that copy without a default.
                    if(multiIndex - 1 < columnNode.MultiColumnValues.Count)
                        defaultValue = columnNode.MultiColumnValues[multiIndex - 1];

                    if (!string.IsNullOrEmpty(defaultValue))
                        UploadDesignerUtility.SetDefaultValue(column, UploadDesignerUtility.UploadDefaultValueSource.Normal, defaultValue);
                }
            }
            AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(_query, query);

            UploadDesignerUtility.SetInstructions(query, Instructions);
            // Written as "True" or "False", the form QueryUpdated reads back with bool.Parse.
            query.Attributes [ AtlasQueryAttributeName.IGNORE_VALIDATION ] = IsBypassValidation.ToString();
            // Query.Columns receives the line columns only; the header columns went to
            // JournalHeaderColumns above.
            query.Columns = lineColumns;
            base.UpdateQuery(query);
        }



        /// <summary>
        /// Adds child and its descendants to the query and links child under parent when the key is
        /// not already there. A child whose key is already in dataSourceKeyList is skipped along
        /// with its whole subtree.
        /// </summary>
        private static void DataSourceUpdate(Type.IQuery query, DataSource parent, DataSource child, List<string> dataSourceKeyList)
        {
            if (!dataSourceKeyList.Contains(child.Key))
            {                
                query.AddDataSource(child);

                if (!parent.ChildDataSources.ContainsKey(child.Key))
                {
                    parent.ChildDataSources.Add(child.Key,child);
                }

                foreach (var t in child.ChildDataSources.Values)
                {
                    DataSourceUpdate(query, child, t, dataSourceKeyList);
                }
            }


                
        }

        /// <summary>
        /// Build the Title -> Columns hierarchy
        /// </summary>
        public override void BuildHierarchy()
        {
            // Multi-column nodes in the lines belong in the column node, and plain nodes in the
            // column node belong in the lines. Both kinds are gathered first and moved afterwards,
            // so no Items collection changes while it is being read.
            var multiNodes = new List<UploadColumnNode>();
            //Check columns to see if it belongs to header or line

            foreach (UploadColumnNode columnNode in _journalHeaderNode.Items)
            {
                if (columnNode == _companyNode)
                    continue;
                // The header may not hold multi-column fields; finding one stops saving and
                // loading with a DataException.
                if (columnNode.ColumnProperties.IsMultiColumns) 
                {
                    throw new DataException("Journal header should not have any multi column nodes");
                }
              
            }
            foreach (UploadColumnNode columnNode in _journalLinesNode.Items)
            {
                if (columnNode == _companyNode)
                    continue;
                //Multi column nodes in the lines
                //belong to the columns
                if (columnNode.ColumnProperties.IsMultiColumns)
                {
                    multiNodes.Add(columnNode);
                }

            }

            foreach (UploadColumnNode columnNode in _columnNode.Items)
            {
                if (columnNode == _companyNode)
                    continue;
                //Non multi column nodes in the columns belong to the lines
                if (!columnNode.ColumnProperties.IsMultiColumns)
                {
                    multiNodes.Add(columnNode);
                }
            }


            foreach (var multiNode in multiNodes)
            {
                if (multiNode == _companyNode) continue;
                if (multiNode.ColumnProperties.IsMultiColumns)
                {
                    _journalLinesNode.RemoveChild(multiNode);
                    _columnNode.AddChild(multiNode);
                }
                else
                {
                    _columnNode.RemoveChild(multiNode);
                    _journalLinesNode.AddChild(multiNode);
                }
            }

            // Removing and re-adding the column node shows it under the root only while it holds
            // multi-column fields.
            _rootNode.RemoveChild(_columnNode);
            if (_columnNode.HasChildren)
                _rootNode.AddChild(_columnNode);

        }

        /// <summary>
        /// Move the field up in the hierarchy
        /// </summary>
        /// <param name="field">Field to move</param>
        public override void MoveFieldUp(UploadColumnNode field)
        {
            // The company node cannot be moved.
            if (field == _companyNode)
                return;
            var parent = (UploadNodeDataModel)field.Parent;
            int currentIndex = parent.IndexOfChild(field);

            // A field at index 3 moves to index 2; a field at index 1 stays where it is.
            if (currentIndex > 1) // Account for Company node
            {
                parent.MoveChild(currentIndex, currentIndex - 1);
            }
        }

        /// <summary>
        /// Move the field down in the hierarchy
        /// </summary>
        /// <param name="field">Field to move</param>
        public override void MoveFieldDown(UploadColumnNode field)
        {
            if (field == _companyNode)
                return;

            var parent = (UploadNodeDataModel)field.Parent;
            int currentIndex = parent.IndexOfChild(field);

            // A field already last stays put; with four children, index 3 does not move.
            if (currentIndex >= 0 && currentIndex < parent.ChildrenCount() - 1)
            {
                parent.MoveChild(currentIndex, currentIndex + 1);
            }
        }

        /// <summary>
        /// Get the list of columns for the specified node (or the root node)
        /// </summary>
        /// <param name="node">Node to retrive children for (or null for root)</param>
        /// <returns>List of column nodes in order of selection</returns>
        public override List<UploadColumnNode> GetChildrenForNode(UploadNodeDataModel node)
        {
            // A column node resolves to its header or lines parent. A details node is used as
            // given, and anything else, including null, falls back to the header.
            UploadDetailsNode detailNode = node as UploadDetailsNode;
            var columnNodes = new List<UploadColumnNode>();

            if (node is UploadColumnNode)
                detailNode = (UploadDetailsNode)GetParentNodeByColumn(((UploadColumnNode)node).Column);
            if (detailNode == null)
                detailNode = _journalHeaderNode;
            // Every child is cast to UploadColumnNode, so a details node must hold only column
            // nodes.
            foreach (UploadColumnNode child in detailNode.Items)
            {
                columnNodes.Add(child);
            }

            return columnNodes;
        }


        /// <summary>
        /// Get the data source for the specified node
        /// </summary>
        /// <param name="node">Node to retrive data source for</param>
        /// <returns>Data source</returns>
        public override DataSource GetDataSourceForNode(UploadNodeDataModel node)
        {
            // Resolves the node the same way as GetChildrenForNode. When no data source is found,
            // the header is used and also selected in the tree as a side effect.
            UploadDetailsNode detailNode = node as UploadDetailsNode;
            DataSource dataSource = null;
            if (node is UploadColumnNode)
                detailNode = (UploadDetailsNode)GetParentNodeByColumn(((UploadColumnNode)node).Column);
            if (detailNode != null)
                dataSource = detailNode.DataSource;
            if (dataSource == null)
            {
                _journalHeaderNode.IsSelected = true;
                dataSource = _journalHeaderNode.DataSource;
            }
            return dataSource;
        }

        
        /// <summary>
        /// Describes the two-level layout: the header data source has no parent and the lines data
        /// source is its child.
        /// </summary>
        public override List<UploadDataSourceRelation> GetDataSourcesRelations()
        {
               var headerNode = _journalHeaderNode.DataSource;
               var lineNode = _journalLinesNode.DataSource;
               
            return new List<UploadDataSourceRelation>
                {
                    new UploadDataSourceRelation
                        {
                            DataSource = headerNode,
                            ParentDataSource = null
                        },
                    new UploadDataSourceRelation
                        {
                            DataSource = lineNode,
                            ParentDataSource = headerNode
                        }
                    
                }
            ;
        }

        /// <summary>
        /// Returns header, then lines, then multi-column nodes. Unlike UpdateQuery, it includes the
        /// company node.
        /// </summary>
        public override List<UploadColumnNode> GetOrderedSelectedFields()
        {
            var list = new List<UploadColumnNode>();
            foreach (UploadColumnNode columnNode in _journalHeaderNode.Items)
            {
                list.Add(columnNode);
            }
            foreach (UploadColumnNode columnNode in _journalLinesNode.Items)
            {
                list.Add(columnNode);
            }
            foreach (UploadColumnNode columnNode in _columnNode.Items)
            {
                list.Add(columnNode);
            }
            return list;
        }

        public override void SetTemplateTitle(string title)
        {
            _titleNode.Title = title;
        }

        public override string GetTemplateTitle()
        {
            return _titleNode.Title;
        }


        /// <summary>
        /// UpdateReturnField matches the saved return field against this list, so only header
        /// columns can serve as the return field.
        /// </summary>
        public List<UploadColumnNode> GetHeaderColumns()
        {
           return GetChildrenForNode(_journalHeaderNode);
        }
    }
}
