using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Runtime model of a main table upload: one row per upload column of the template (or, for a
    /// template without columns, per field of the main table), plus the company row when the main
    /// table has a DataAreaId field. The journal upload's model does the same for header and lines.
    /// </summary>
    public class UploadRuntimeModel : UploadRuntimeModelBase
    {
        public UploadRuntimeModel(AtlasUserControlBase host) : base(host)
        {
        }

        public override void UpdateQuery(Query query)
        {
            if (_query == null)
            {
                return;
            }
            if (_companyEntry != null)
            {
                string company = _companyEntry.Value;
                // As in the journal upload: a value starting with "=" is a company range, any
                // other non-empty value a single DataAreaId.
                query.Attributes.Remove(AtlasQueryAttributeName.CompanyRange);
                query.Attributes.Remove(AtlasQueryAttributeName.DataAreaId);
                if (!string.IsNullOrEmpty(company))
                {
                    if (company.StartsWith("="))
                    {
                        query.Attributes[AtlasQueryAttributeName.CompanyRange] = company;
                    }
                    else
                    {
                        query.Attributes[AtlasQueryAttributeName.DataAreaId] = company;
                    }
                }
            }

            List<Column> columns = new List<Column>();
            foreach (UploadRuntimeColumnData columnData in UploadColumnsCollection)
            {
                if (columnData != _companyEntry)
                {
                    Column column = columnData.Column;
                    // The entered value travels in the query as the column default.
                    columnData.ColumnProperties.DefaultValue = columnData.Value;
                    columnData.ColumnProperties.UpdateColumn(column);
                    columns.Add(column);
                }
            }
            AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(_query, query);
            query.Columns = columns;
            UploadQueryHelper.ValidateInventDim(query);
        }

        public override void QueryUpdated(Query query)
        {
            _query = query;
            _companyEntry = null;
            UploadColumnsCollection.Clear();
            UploadColumnsCollectionView.Refresh();

            string paramCompany;
            if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.CompanyRange, out paramCompany) || string.IsNullOrEmpty(paramCompany))
            {
                query.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out paramCompany);
            }

            DataSource mainDs = query.PrimaryDataSource;
            Aot aot = _host.Client.AotByName(query.DataConnection.Name, mainDs.Name);
            AxField dataAreaIdField;
            if (aot.Fields.TryGetValue("DataAreaId", out dataAreaIdField))
            {
                string helpText = dataAreaIdField.Attributes["Label"];
                Column columnEntry = new Column(new FieldOutputField(paramCompany, "DataAreaId", helpText, mainDs, "String"), 0);
                _companyEntry = new UploadRuntimeColumnData(columnEntry, dataAreaIdField.Attributes["HelpText"], mainDs, query.DataConnection.Name)
                {
                    Value = paramCompany
                };
                UploadColumnsCollection.Add(_companyEntry);
            }

            // A template without columns uploads every field of the main table.
            if (query.Columns.Count == 0)
            {
                AddColumnsFromAOT(query, aot);
            }
            else
            {
                AddColumnsFromQuery(query, aot);
            }
        }

        protected override void AddColumnsFromQuery(Query query, Aot aot)
        {
            Dictionary<string, int> idMap = new Dictionary<string, int>();
            foreach (Column column in query.Columns)
            {
                var ds = UploadDesignerUtility.GetFieldFromColumn(column);
                var fieldDs = query.GetDataSource(ds.DataSourceKey);
                var fieldAot = _host.Client.AotByName(query.DataConnection.Name, fieldDs.Name);
                var axField = fieldAot.Fields[ds.Name];
                string instructions = UploadDesignerUtility.GetInstructions(column);
                string helpText = string.IsNullOrEmpty(instructions) ? axField.Attributes["HelpText"] : instructions;

                UploadRuntimeColumnData columnData = new UploadRuntimeColumnData(column, helpText, fieldDs, query.DataConnection.Name);
                // Repeats of a multi-column field are numbered per column name from 1.
                if (UploadDesignerUtility.GetIsMultiColumn(column))
                {
                    int index;
                    if (!idMap.TryGetValue(column.Name, out index))
                    {
                        index = 0;
                    }
                    index++;
                    idMap[column.Name] = index;
                    columnData.IsMultiColumn = true;
                    columnData.ColumnIndex = index;
                }
                UploadColumnsCollection.Add(columnData);
            }
        }
    }
}
