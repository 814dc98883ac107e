/*
 * Creates editor view-model nodes for a query's filters, its fields and the style of its output
 * fields. The filter and field builders look up the entry on the data source by name. When there
 * is none, they build a new one from the controller's entity metadata and mark it missing if the
 * database field is not found. Each editor gets an IsFieldExists closure that checks the data
 * source again on every call. The style builder chooses a FieldStyleType from the query's
 * presentation type and from where the output field sits in the report or matrix, then fills in
 * group totals. It passes itself as the node's callback so the node can ask for its grouping state
 * to be refreshed later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;

namespace CyriRen.Atlas6.Controls.MVM.FieldEditors
{
    public abstract class EditorBuilderBase
    {
        /// <summary>
        /// Returns null when the entity is not found or when it has no field with that name.
        /// </summary>
        protected EntityField TryGetEntityField(IAtlasController atlas, string connectionName, string tableName, string fieldName)
        {
            var entity = atlas.EntityByName(connectionName, tableName);
            EntityField entityField = null;
            if (entity != null)
            {
                entity.Fields.TryGetValue(fieldName, out entityField);
            }
            return entityField;
        }
    }


    public class EditFilterEditorBuilder : EditorBuilderBase
    {
        public EditFilterEditorBuilder(IAtlasController atlas, IEditFilterNodeCallback editFilterCallback, IEditFilterNodeOperations editFilterOperations)
        {
            Atlas = atlas;
            EditFilterCallback = editFilterCallback;

            EditFilterOperations = editFilterOperations;
        }

        private IAtlasController Atlas { get; }
        private IEditFilterNodeCallback EditFilterCallback { get; }
        private IEditFilterNodeOperations EditFilterOperations { get; }

        /// <summary>
        /// A filter the data source already holds is returned unchanged. Otherwise a new NewFilter
        /// is built from the metadata.
        /// </summary>
        private NewFilter GetFilter(NewDataSource dataSource, string name)
        {
            var filter = dataSource.GetFilter(name);
            if (filter == null)
            {
                // The connection name is needed only when the filter has to be built from
                // metadata. Without it, an exception names the table.
                if(String.IsNullOrEmpty(dataSource.Query?.ConnectionName))
                {
                    throw new Exception(String.Format("Failed to retrieve connection name for table '{0}'", dataSource.Name));
                }

                var connectionName = dataSource.Query.ConnectionName;
                var dbField = TryGetEntityField(Atlas, connectionName, dataSource.Name, name);
                filter = new NewFilter(dataSource, dbField);
                // When the metadata lookup found nothing, the filter is flagged missing and given
                // the requested name so the editor can still show it.
                filter.IsMissing = dbField == null;
                if (filter.IsMissing)
                {
                    filter.Name = name;
                }
            }
            return filter;
        }

        public EditFilterNode CreateEditor(NewDataSource fieldDataSource, string fieldName)
        {
            var filter = this.GetFilter(fieldDataSource, fieldName);

            // IsFieldExists asks the data source again on each call, so it reflects filters added
            // or removed after the editor was created. Add/remove is always enabled here; the
            // upload builders in FieldEditorsBuilder turn it off afterwards.
            var editor = new EditFilterNode(this.Atlas, filter, this.EditFilterCallback, this.EditFilterOperations)
            {
                IsFieldExists = () => fieldDataSource.GetFilter(fieldName) != null,
                CanAddRemove = true
            };

            return editor;
        }
    }

    public class EditFieldEditorBuilder : EditorBuilderBase
    {
        public EditFieldEditorBuilder(IAtlasController atlas, IEditFieldNodeCallback editFieldCallback, IEditFieldNodeOperations editFieldOperations)
        {
            Atlas = atlas;
            EditFieldCallback = editFieldCallback;

            EditFieldOperations = editFieldOperations;
        }

        private IAtlasController Atlas { get; }
        private IEditFieldNodeCallback EditFieldCallback { get; }
        private IEditFieldNodeOperations EditFieldOperations { get; }


        /// <summary>
        /// Follows the same lookup-or-build rule as GetFilter, but for fields.
        /// </summary>
        private NewField GetField(NewDataSource dataSource, string name)
        {
            var field = dataSource.GetField(name);
            if (field == null)
            {
                if(String.IsNullOrEmpty(dataSource.Query?.ConnectionName))
                {
                    throw new Exception(String.Format("Failed to retrieve connection name for table '{0}'", dataSource.Name));
                }

                var connectionName = dataSource.Query.ConnectionName;
                var dbField = TryGetEntityField(Atlas, connectionName, dataSource.Name, name);
                field = new NewField(dataSource, dbField);
                field.IsMissing = dbField == null;
                if (field.IsMissing)
                {
                    field.Name = name;
                }
            }
            return field;
        }

        public EditFieldNode CreateEditor(NewDataSource fieldDataSource, string fieldName, bool canAddRemove)
        {
            var field = this.GetField(fieldDataSource, fieldName);

            // Whether add/remove is allowed is decided by the caller; FieldEditorsBuilder derives
            // it from the query's type and formula.
            var editor = new EditFieldNode(this.Atlas, field, this.EditFieldCallback, this.EditFieldOperations)
            {
                IsFieldExists = () => fieldDataSource.GetField(fieldName) != null,
                CanAddRemove = canAddRemove
            };

            return editor;
        }
    }

    /// <summary>
    /// Implements the style node callback and hands itself to each EditFieldStyleNode, which routes
    /// UpdateGroupingState back here.
    /// </summary>
    public class EditFieldStyleEditorBuilder : EditorBuilderBase, IEditFieldStyleNodeCallback
    {
        public EditFieldStyleEditorBuilder(IAtlasController atlas, NewClientQuery query)
        {
            this.Atlas = atlas;
            this.Query = query;
        }
        private IAtlasController Atlas { get; }
        private NewClientQuery Query { get; }



        /// <summary>
        /// Returns null for a null field and for Balance, Cache or any presentation type not
        /// listed. A report or matrix field that sits in none of the query's groupings throws
        /// instead.
        /// </summary>
        private EditFieldStyleNode BuildStyleEditor(IOutputField outputField)
        {
            if (outputField == null)
            {
                return null;
            }

            var showFieldStyleNode = true;
            // Every branch that shows the node overwrites this initial value.
            var fieldStyleType = FieldStyleType.ReportColumn;
            switch (Query.Type)
            {
                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportPivotTable:
                    // Checks run in order and the first match wins. Example: a field in both
                    // SideColumns and ValueColumns is styled as MatrixSide.
                    if (Query.Matrix.SideColumns.Contains(outputField))
                    {
                        fieldStyleType = FieldStyleType.MatrixSide;
                    }
                    else if (Query.Matrix.TopColumns.Contains(outputField))
                    {
                        fieldStyleType = FieldStyleType.MatrixTop;
                    }
                    else if (Query.Matrix.ValueColumns.Contains(outputField))
                    {
                        fieldStyleType = FieldStyleType.MatrixValue;
                    }
                    else if (Query.Matrix.Groups.Any(group => group.Column == outputField))
                    {
                        fieldStyleType = FieldStyleType.ReportGroup;
                    }
                    else
                    {
                        throw new Exception($"Matrix field not used in Row/Column groupings nor aggregated data: {outputField.Name}");
                    }
                    break;
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportSummary:
                    if (Query.Report.OutputColumns.Contains(outputField))
                    {
                        fieldStyleType = FieldStyleType.ReportColumn;
                    }
                    else if (Query.Report.Groups.Any(g => g.Column == outputField))
                    {
                        fieldStyleType = FieldStyleType.ReportGroup;
                    }
                    else
                    {
                        throw new Exception($"Report field not used in output columns or groupings: {outputField.Name}");
                    }
                    break;
                case QueryPresentationType.Lookup:
                    fieldStyleType = FieldStyleType.Lookup;
                    break;
                case QueryPresentationType.ChartBar:
                case QueryPresentationType.ChartLine:
                case QueryPresentationType.ChartArea:
                case QueryPresentationType.ChartPie:
                case QueryPresentationType.ChartScatter:
                    fieldStyleType = FieldStyleType.Chart;
                    break;
                case QueryPresentationType.Balance:
                case QueryPresentationType.Cache:
                default:
                    showFieldStyleNode = false;
                    break;
            }

            if (showFieldStyleNode)
            {
                var styleEditor = new EditFieldStyleNode(this, this.Atlas, outputField)
                {
                    StyleType = fieldStyleType,
                    IsFieldExists = () => this.Query.OutputFields.Contains(outputField),
                };

                // The total aggregation is copied from the field's style properties when the node
                // is created.
                styleEditor.TotalAggregation = outputField.StyleProperties.TotalAggregation;
                // Only MatrixValue and ReportColumn get group totals and only Lookup gets a pick
                // action; the other style types get nothing extra.
                switch (fieldStyleType)
                {
                    case FieldStyleType.MatrixValue:
                        CheckForGrouping(outputField, Query.Matrix.Groups, styleEditor);
                        break;
                    case FieldStyleType.Lookup:
                        {
                            styleEditor.PickLookupAction = field =>
                            {
                                // An empty or null pick leaves the current LookupReturnLocation
                                // unchanged. The value is written to the field passed to the
                                // action.
                                var returnLook = Atlas.Core.PickRange("Select return address for lookup");
                                if (!String.IsNullOrEmpty(returnLook))
                                {
                                    field.StyleProperties.LookupReturnLocation = returnLook;
                                }
                            };
                        }
                        break;
                    case FieldStyleType.ReportColumn:
                        CheckForGrouping(outputField, Query.Report.Groups, styleEditor);
                        break;
                }

                return styleEditor;
            }

            return null;
        }

        /// <summary>
        /// GroupTotals is cleared first so repeated calls rebuild it. Reverse().Skip(1) leaves out
        /// the last group in the list. Example: groups [A, B, C] give totals for B, then A; a
        /// single group sets HasReportGroup but adds no totals. First throws if the field's style
        /// properties have no total entry for a listed group.
        /// </summary>
        private static void CheckForGrouping(IOutputField outputField, IList<NewReportGroup> groups, EditFieldStyleNode styleNode)
        {
            styleNode.GroupTotals.Clear();
            if (groups.Any())
            {
                styleNode.HasReportGroup = true;

                foreach (var reportGroup in groups.Reverse().Skip(1))
                {
                    var groupTals = outputField.StyleProperties.GroupTotals.First(g => g.Group == reportGroup);
                    styleNode.GroupTotals.Add(new FieldStyleNodeGroupTotal(reportGroup.Column.DisplayLabel, styleNode, groupTals));
                }
            }
        }

        public void UpdateGroupingState(EditFieldStyleNode fieldStyleNode)
        {
            // The node calls this through the callback interface. Its Info field is checked
            // against the query's current groups.
            CheckForGrouping(fieldStyleNode.Info, this.GetReportGroups(), fieldStyleNode);
        }

        /// <summary>
        /// Report groups are used when Report is set, even if Matrix is also set. A null query,
        /// null parts or null groups give an empty array, so CheckForGrouping never receives null.
        /// </summary>
        private IList<NewReportGroup> GetReportGroups()
        {
            IList<NewReportGroup> groups = null;
            if (Query != null)
            {
                if (Query.Report != null)
                {
                    groups = Query.Report.Groups;
                }
                else if (Query.Matrix != null)
                {
                    groups = Query.Matrix.Groups;
                }
            }
            return groups ?? new NewReportGroup[] { };
        }

        /// <summary>
        /// May return null; see BuildStyleEditor for the cases.
        /// </summary>
        public EditFieldStyleNode CreateEditor(IOutputField outputField)
        {
            return this.BuildStyleEditor(outputField);
        }
    }
}
