/*
 * Builds and edits an upload template for a query with one primary data source. Its fields are
 * kept as nodes under a root tree with a title node, a details group for single fields and a
 * multi-column group. QueryUpdated resets state and adds a company node when the AOT table has a
 * DataAreaId field. It then loads the query's columns, or AOT-derived ones when there are none,
 * through AddSelectedField and calls BuildHierarchy. UpdateQuery regroups nodes and writes the
 * title, company, columns, instructions and validation flag back to the query. The company node is
 * kept out of removal, moves and regrouping, and its value is saved as a query attribute rather
 * than a column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using Type = CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class UploadDesignModel : UploadDesignModelBase
    {
        /// <summary>
        /// Holds fields flagged IsMultiColumns; BuildHierarchy attaches it to the root only while
        /// it has children.
        /// </summary>
        private readonly UploadColumnDetailsNode _columnNode;
        /// <summary>
        /// Holds single-value fields, including the company node when one exists.
        /// </summary>
        private readonly UploadDetailsNode _detailsNode;
        private readonly UploadTitleNode _titleNode;

        /// <summary>
        /// Only the title and details groups join the root here; the multi-column group is attached
        /// later by BuildHierarchy.
        /// </summary>
        public UploadDesignModel(ClientServiceResilientProxy client)
        {
            _client = client;
            _columnNode = new UploadColumnDetailsNode { IsExpanded = true };
            _titleNode = new UploadTitleNode { IsExpanded = true };
            _detailsNode = new UploadDetailsNode { IsExpanded = true };
            _rootNode.AddChild(_titleNode);
            _rootNode.AddChild(_detailsNode);
        }

        public override QueryType UploadType
        {
            get { return _uploadType; } 
            set
            {
                _uploadType = value;
                if(_companyNode != null)
                {
                    // The company field is locked for the two recruitment query types and editable
                    // for every other type.
                    _companyNode.IsEnabled = !(_uploadType.Equals(QueryType.WorkerRecruitmentBulk) ||
                                           _uploadType.Equals(QueryType.Recruitment));
                }

                // All three groups receive the new type before the change notifications are raised
                // and the view is refreshed.
                _titleNode.QueryType = value;
                _detailsNode.QueryType = value;
                _columnNode.QueryType = value;
                NotifyPropertyChanged("UploadType");
                NotifyQueryTypeChanged(value);
                RefreshView();
            }
        }

        public override int NumColumns
        {
            get { return _numColumns; }
            set
            {
                _numColumns = value;
                // UpdateQuery reads NumColumns to decide how many copies of each multi-column
                // field it writes.
                _columnNode.NumColumns = _numColumns;
            }
        }

        public override void QueryUpdated(Query query, QueryType uploadType)
        {
            // All per-query state is reset: the selection and both groups are emptied, while the
            // title and details nodes stay attached to the root.
            SelectedFields.Clear();
            _connectionName = query.DataConnection.Name;
            _dataSource = query.PrimaryDataSource;
            _titleNode.SetDataSource(DataSource);
            _detailsNode.SetDataSource(DataSource);
            _detailsNode.Items.Clear();
            _columnNode.Items.Clear();
            Instructions = UploadDesignerUtility.GetInstructions(query);
            IsBypassValidation = false;

            string bypass;
            if(query.Attributes.TryGetValue(AtlasQueryAttributeName.IGNORE_VALIDATION, out bypass))
            {
                // bool.Parse accepts only True or False text, in any case, and throws on anything
                // else; UpdateQuery writes the flag in that form.
                IsBypassValidation = bool.Parse(bypass);
            }

            // Reset before loading so a query without multi-column fields ends with zero;
            // AddSelectedField sets it again for each new multi-column field.
            NumColumns = 0;
            Aot aot = _client.AotByName(query.DataConnection.Name, query.PrimaryDataSource.Name);
            AxField axField;
            if (aot.Fields.TryGetValue("DataAreaId", out axField))
            {
                string label = axField.Attributes["Label"];

                string companyDefaultValue;
                // The default comes from the Company attribute, falling back to CompanyName; with
                // neither present it stays null.
                if(!query.Attributes.TryGetValue(AtlasQueryAttributeName.Company,out companyDefaultValue))
                {
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.CompanyName, out companyDefaultValue);
                }
                
                Column c = new Column(new FieldOutputField(companyDefaultValue, "DataAreaId", label, query.PrimaryDataSource, "String"), 0)
                               {
                                   UploadValue = companyDefaultValue
                               };
                // Added right after the details group is cleared, so it lands at index 0 there, a
                // position MoveFieldUp never moves another field into.
                _companyNode = AddSelectedField(c, _dataSource);
            } 
            else
            {
                _companyNode = null;
            }
            // LoadQuery sets UploadType, whose setter reads _companyNode, so the company node is
            // settled first.
            LoadQuery(query, uploadType);
            BuildHierarchy();
        }

        private void LoadQuery(Query query, QueryType uploadType)
        {
            _query = query;
            // Goes through the setter, so the company lock, group query types, notifications and
            // RefreshView all run here.
            UploadType = uploadType;
            string title;
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out title))
            {
                _titleNode.Title = title;
            }

            string companyName;
            if(_companyNode != null)
            {
                // An empty Company value also falls back to CompanyName here; with neither present
                // DefaultValue becomes null.
                if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.Company, out companyName) ||
                    string.IsNullOrEmpty(companyName))
                {
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.CompanyName, out companyName);
                }
                _companyNode.ColumnProperties.DefaultValue = companyName;
            }
            Aot aot = _client.AotByName(query.DataConnection.Name, query.PrimaryDataSource.Name);

            List<Column> columns;
            // A query with no columns is seeded from the AOT fields of the primary data source.
            if (query.Columns.Count == 0)
            {
                columns = GetColumnsFromAOT(aot, DataSource);
            }
            else
                columns = query.Columns;

            foreach (Column column in columns)
            {
                // Each column is added under the data source that its field key resolves to in the
                // query.
                DataSource ds = query.GetDataSource(UploadDesignerUtility.GetFieldFromColumn(column).DataSourceKey);
               AddSelectedField(column, ds);
            }
        }

        /// <summary>
        /// Syncs the selection to selectedColumns, leaving the company node alone. The caller's
        /// list is changed: matched columns are taken out of it, so afterwards it holds only the
        /// new columns.
        /// </summary>
        public override void UpdateSelectedFields(List<Column> selectedColumns, UploadNodeDataModel selectedRootNode)
        {
            // Removals are collected first because RemoveSelectedField changes SelectedFields,
            // which is being enumerated here.
            List<UploadColumnNode> deletedFields = new List<UploadColumnNode>();
            Column foundColumn;
            foreach (UploadColumnNode field in SelectedFields)
            {
                if(field != _companyNode)
                {
                    foundColumn = null;
                    foreach (Column selectedColumn in selectedColumns)
                    {
                        if (UploadDesignerUtility.AreColumnsEqual(field.Column, selectedColumn))
                        {
                            foundColumn = selectedColumn;
                            break;
                        }
                    }

                    if (foundColumn != null)
                    {
                        selectedColumns.Remove(foundColumn); // this is already added do not add it again
                    }
                    else
                    {
                        deletedFields.Add(field);
                    }
                }
            }

            foreach (UploadColumnNode field in deletedFields)
            {
                // The field is also dropped from its data source's output fields before its node
                // is removed.
                field.DataSource.OutputFields.Remove(field.Column.FieldKey);
                RemoveSelectedField(field);
            }

            foreach (Column selectedColumn in selectedColumns)
            {
                AddSelectedField(selectedColumn, UploadDesignerUtility.GetFieldFromColumn(selectedColumn).DataSource);
            }
        }

        /// <summary>
        /// When an equal column is already selected its node is returned, so no column ever gets a
        /// second node.
        /// </summary>
        public override UploadColumnNode AddSelectedField(Column column, DataSource dataSource)
        {
            UploadColumnNode columnNode = SelectedFields.Find(item => item.IsEqual(column));
            if (columnNode == null)
            {
                columnNode = new UploadColumnNode(column, dataSource, ConnectionName) {IsShowSystemName = IsShowSystemName};
                // Subscribed so the node follows the model's system-name toggle;
                // RemoveSelectedField unsubscribes it.
                OnSystemNameChange += columnNode.OnSystemNameChange;
                SelectedFields.Add(columnNode);
                if (UploadDesignerUtility.GetIsMultiColumn(column))
                {
                    columnNode.ColumnProperties.IsMultiColumns = true;
                    // Each new multi-column field overwrites NumColumns, so the last one added
                    // sets the count for all.
                    NumColumns = UploadDesignerUtility.GetNumColumns(column);
                    _columnNode.AddChild(columnNode);
                } else
                {
                    _detailsNode.AddChild(columnNode);
                }
            }
            else if (UploadDesignerUtility.GetIsMultiColumn(column))
            {
                UploadDesignerUtility.UploadDefaultValueSource source;
                // A further equal multi-column column is one of the copies UpdateQuery writes; its
                // default, or an empty string, is appended. A field saved as three columns whose
                // copies default to A and B gives one node with MultiColumnValues [A, B].
                string valueForColumn = UploadDesignerUtility.GetDefaultValue(column, out source) ?? string.Empty;
                columnNode.MultiColumnValues.Add(valueForColumn);
            }
            return columnNode;
        }
    
        public override void RemoveSelectedField(UploadColumnNode node)
        {
            // The company node is never removed; other nodes are detached from the group their
            // IsMultiColumns flag names.
            if(node != _companyNode)
            {
                OnSystemNameChange -= node.OnSystemNameChange;
                SelectedFields.Remove(node);

                if (node.ColumnProperties.IsMultiColumns)
                    _columnNode.RemoveChild(node);
                else
                    _detailsNode.RemoveChild(node);
            }
        }

        public override void UpdateQuery(Query query)
        {
            List<Column> columns = new List<Column>();
            // Regrouping first puts every node in the group its flag names, which the two loops
            // below depend on.
            BuildHierarchy();

            query.Attributes[AtlasQueryAttributeName.ReportTitle] = _titleNode.Title;

            // Company attributes are rewritten only for Upload queries; for other types they are
            // left as they were.
            if (UploadType.Equals(QueryType.Upload))
            {
                query.Attributes.Remove(AtlasQueryAttributeName.Company);
                query.Attributes.Remove(AtlasQueryAttributeName.CompanyName);

                string text = string.Empty;
                if(_companyNode != null)
                {
                    text = _companyNode.ColumnProperties.DefaultValue;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    // A value starting with = is stored under Company and any other text under
                    // CompanyName; an empty value leaves both removed.
                    if (text.StartsWith("="))
                    {
                        query.Attributes[AtlasQueryAttributeName.Company] = text;
                    }
                    else
                    {
                        query.Attributes[AtlasQueryAttributeName.CompanyName] = text;
                    }
                }
            }

            foreach (UploadColumnNode node in _detailsNode.Items)
            {
                // The company node is skipped since its value is saved as an attribute; other
                // fields become fresh columns carrying their current properties.
                if (node != _companyNode)
                {
                    FieldOutputField field = UploadDesignerUtility.GetFieldFromColumn(node.Column);
                    Column column = new Column(field, 0);
                    node.ColumnProperties.UpdateColumn(column);
                    columns.Add(column);
                }
            }

            foreach (UploadColumnNode node in _columnNode.Items)
            {
                FieldOutputField field = UploadDesignerUtility.GetFieldFromColumn(node.Column);
                Column column = new Column(field, 0);
                node.ColumnProperties.UpdateColumn(column);
                // The first column of a multi-column field is marked multi-column with the total
                // count.
                UploadDesignerUtility.SetMultiColumn(column, true, NumColumns);
                columns.Add(column);

                // NumColumns - 1 copies follow, each flagged MultiColumnValue and given the stored
                // value for its position when one is non-empty. With NumColumns 3 and
                // MultiColumnValues [A], the copies get A and no default.
                for (int i = 1; i < NumColumns; i++)
                {
                    column = new Column(field, 0);
                    column.Attributes[ColumnAttributes.MultiColumnValue] = bool.TrueString;
                    string valueForColumn = null;
                    if (i - 1 < node.MultiColumnValues.Count)
                    {
                        valueForColumn = node.MultiColumnValues[i - 1];
                    }
                    if (!string.IsNullOrEmpty(valueForColumn))
                    {
                        UploadDesignerUtility.SetDefaultValue(column, UploadDesignerUtility.UploadDefaultValueSource.Normal,
                                                              valueForColumn);
                    }
                    columns.Add(column);
                }
            }

        
            // Columns are replaced outright, details fields first, then multi-column fields.
            query.Columns = columns;
            UploadDesignerUtility.SetInstructions(query, Instructions);

            query.Attributes[AtlasQueryAttributeName.IGNORE_VALIDATION] = IsBypassValidation.ToString();
            base.UpdateQuery(query);
        }

        /// <summary>
        /// Moves each non-company node whose IsMultiColumns flag no longer matches its group into
        /// the other group; moves are collected first so neither Items collection changes while
        /// being enumerated.
        /// </summary>
        public override void BuildHierarchy()
        {
            List<UploadColumnNode> deletedList = new List<UploadColumnNode>();

            foreach (UploadColumnNode field in _detailsNode.Items)
            {
                if (field != _companyNode)
                {
                    if (field.ColumnProperties.IsMultiColumns)
                        deletedList.Add(field);
                }
            }
            foreach (UploadColumnNode field in _columnNode.Items)
            {
                if (field != _companyNode)
                {
                    if (!field.ColumnProperties.IsMultiColumns)
                        deletedList.Add(field);
                } 
            }

            foreach (UploadColumnNode field in deletedList)
            {
                if (field != _companyNode)
                {
                    if (field.ColumnProperties.IsMultiColumns)
                    {
                        _detailsNode.RemoveChild(field);
                        _columnNode.AddChild(field);
                    } else
                    {
                        _columnNode.RemoveChild(field);
                        _detailsNode.AddChild(field);
                    }
                }
            }
            
            // The group is detached and re-attached only when it has children, so it shows in the
            // tree just while it holds fields.
            _rootNode.RemoveChild(_columnNode);
            if (_columnNode.HasChildren)
                _rootNode.AddChild(_columnNode);
        }

        public override void MoveFieldUp(UploadColumnNode field)
        {
            if (field == _companyNode)
            {
                return;
            }
            {
                // A field moves only within the group its flag names.
                UploadNodeDataModel collection = (!field.ColumnProperties.IsMultiColumns) ? _detailsNode : _columnNode;
                int index = collection.IndexOfChild(field);
                // Positions 0 and 1 stay put, so nothing moves into index 0; a field not found
                // gives -1 and is ignored.
                if (index > 1)
                {
                    collection.MoveChild(index, index - 1);
                }
            }
        }

        public override void MoveFieldDown(UploadColumnNode field)
        {
            if (field == _companyNode)
            {
                return;
            }
            UploadNodeDataModel collection = ( !field.ColumnProperties.IsMultiColumns) ? _detailsNode : _columnNode;
            int index = collection.IndexOfChild(field);
            // Moves one place down unless the field is missing or already last.
            if (index >= 0 && index < collection.ChildrenCount() - 1)
            {
                collection.MoveChild(index, index + 1);
            }

        }

        /// <summary>
        /// Every node gets the whole selection and the single data source, as the model uses only
        /// one.
        /// </summary>
        public override List<UploadColumnNode> GetChildrenForNode(UploadNodeDataModel node)
        {
            return SelectedFields;
        }

        public override DataSource GetDataSourceForNode(UploadNodeDataModel node)
        {
            return DataSource;
        }


        /// <summary>
        /// Reports one relation: the primary data source with no parent.
        /// </summary>
        public override List<UploadDataSourceRelation> GetDataSourcesRelations()
        {
            return new List<UploadDataSourceRelation>
                       {
                           new UploadDataSourceRelation
                               {
                                   DataSource = DataSource,
                                   ParentDataSource = null
                               }
                       };
        }

        /// <summary>
        /// Details fields, then multi-column fields, the order UpdateQuery writes, though here the
        /// company node is included when in the details group.
        /// </summary>
        public override List<UploadColumnNode> GetOrderedSelectedFields()
        {
            List<UploadColumnNode> nodes = new List<UploadColumnNode>();
            foreach (UploadColumnNode field in _detailsNode.Items)
            {
                nodes.Add(field);
            }

            foreach (UploadColumnNode field in _columnNode.Items)
            {
                nodes.Add(field);
            }
            return nodes;
        }

        /// <summary>
        /// UpdateQuery saves this title to the ReportTitle attribute and LoadQuery reads it back.
        /// </summary>
        public override void SetTemplateTitle(string title)
        {
            _titleNode.Title = title;
        }

        public override string GetTemplateTitle()
        {
            return _titleNode.Title;
        }
    }
}
