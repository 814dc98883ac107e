/*
 * Runs the builder dialog for virtual columns and cell formulas, and converts between how a query
 * stores a formula and how the builder edits it. VirtualColumnAdapterFactory wraps a builder
 * Factory, set up for either columns or cell formulas, in a VirtualColumnBuilderAdapter. Each
 * adapter entry point first initializes the builder, then loads the query's output fields as
 * nodes, sets the modes and loads any existing formula, in that order. Stored formulas reference
 * fields as [C n], indexed into a compact list of used fields. Loading rewrites them to absolute
 * indices over all offered fields. The dialog's CloseAction writes the result back through an
 * OutputFieldsContext, and only when the builder's DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using ShowDialogDelegate = CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.ShowDialogDelegate;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{    
    /// <summary>
    /// Holds the controller so each adapter it makes shares the same Atlas state.
    /// </summary>
    public class VirtualColumnAdapterFactory
    {
        private IAtlasController Atlas { get; }

        public VirtualColumnAdapterFactory(IAtlasController atlas)
        {
            Atlas = atlas;
        }
        
        /// <summary>
        /// Column builders receive the managed-column flag from state, so the managed mode can be
        /// offered or left out.
        /// </summary>
        public IVirtualColumnBuilderAdapter VirtualColumn(ShowDialogDelegate showPopup)
        {
            return new VirtualColumnBuilderAdapter(Atlas, MVM.VirtualColumnBuilder.Factory.CreateVirtualColumnFactory(showPopup, Atlas.State, Atlas.State.IsManagedColumnSupported));      
        }               
        /// <summary>
        /// Cell builders get a formula factory without the managed-column flag.
        /// </summary>
        public IVirtualColumnBuilderAdapter CellBuilder(ShowDialogDelegate showPopup)
        {
            return new VirtualColumnBuilderAdapter(Atlas, MVM.VirtualColumnBuilder.Factory.CreateCellFormulaFactory(showPopup, Atlas.State));        
        }              
    }

    public class VirtualColumnBuilderAdapter : IVirtualColumnBuilderAdapter
    {
        private IAtlasController Atlas { get; set; }

        private MVM.VirtualColumnBuilder.Factory Factory { get; }

        public VirtualColumnBuilderAdapter(IAtlasController atlas, MVM.VirtualColumnBuilder.Factory factory)
        {
            Atlas = atlas;
            Factory = factory;
        }

        /// <summary>
        /// Maps the builder's field nodes back to the query's output fields. While a formula is
        /// written out, it also collects the fields the formula actually uses, in first-use order.
        /// </summary>
        private class OutputFieldsContext
        {
            private IFactory Factory { get; set; }            
            public List<IOutputField> OutputFields { get; }
            public List<OutputFieldNode> OutputFieldNodes { get; }
            /// <summary>
            /// UsedOutputFieldNodes and UsedOutputFields grow together, so the same index names the
            /// same field in both. That index is the relative index written into the formula.
            /// </summary>
            public List<OutputFieldNode> UsedOutputFieldNodes { get; } = new List<OutputFieldNode>();
            public List<IOutputField> UsedOutputFields { get; } = new List<IOutputField>();

            public OutputFieldsContext(IFactory factory, IEnumerable<IOutputField> outputFields)
            {
                Factory = factory;
                OutputFields = outputFields.ToList();
                OutputFieldLookup = new Dictionary<OutputFieldNode, IOutputField>();
                OutputFieldNodes = new List<OutputFieldNode>();

                foreach (var outputField in OutputFields)
                {
                    var node = CreateOutputFieldNode(outputField);
                    OutputFieldNodes.Add(node);
                    OutputFieldLookup[node] = outputField;
                }
            }

            /// <summary>
            /// For a NewField, numeric-ness comes from its computed type instead of its IsNumeric
            /// flag.
            /// </summary>
            private OutputFieldNode CreateOutputFieldNode(IOutputField outputField)
            {
                var isNumeric = outputField.IsNumeric;
                if (outputField is NewField newField)
                {
                    isNumeric = newField.GetComputedType().IsNumeric();
                }

                return Factory.CreateOutputFieldNode(outputField.Name, outputField.DisplayLabel, isNumeric);
            }

            public Dictionary<OutputFieldNode, IOutputField> OutputFieldLookup { get; }

            /// <summary>
            /// Given as a callback to GetAtlasFormula; it returns the relative index of a
            /// referenced node. Example: offered fields A, B, C and a formula that references C,
            /// then A, then C again. C gets 0, A gets 1 and the second C reuses 0, leaving
            /// UsedOutputFields as [C, A]. A node missing from OutputFieldLookup makes the
            /// dictionary indexer throw. The lists persist, so later calls on the same context keep
            /// adding to them.
            /// </summary>
            public int GetRelativeIndex(ColumnVariable columnVariable)
            {
                var columnField = columnVariable.Field;
                var relativeIndex = UsedOutputFieldNodes.IndexOf(columnField);
                if (relativeIndex < 0)
                {
                    relativeIndex = UsedOutputFieldNodes.Count;
                    UsedOutputFieldNodes.Add(columnField);

                    // Get absolute output field
                    var outputField = OutputFieldLookup[columnField];
                    UsedOutputFields.Add(outputField);
                }

                return relativeIndex;
            }
        }

        /// <summary>
        /// Writes the builder's result into the field. Formula modes store a relative formula plus
        /// its used fields. Balance and Percentage store the one selected column. Managed and Rank
        /// store no fields. Any other mode throws.
        /// </summary>
        private void BuildVirtualColumn(VirtualColumnBuilderController builder, CalculatedField field, VirtualColumnBuilderAdapter.OutputFieldsContext fieldsContext)
        {
            // Cleared first so fields from the previous definition don't stay alongside the new
            // ones.
            field.Fields.Clear();
            switch (builder.Mode)
            {
                case EditorMode.Value:
                case EditorMode.Text:
                case EditorMode.Link:
                    // UsedOutputFields is filled while this call runs, so the AddRange below must
                    // come after it.
                    var formula = ((FormulaEditorBase)builder.Editor).GetAtlasFormula(fieldsContext.GetRelativeIndex);
                    field.Formula = formula;
                    field.Fields.AddRange(fieldsContext.UsedOutputFields);
                    field.Type = CalculationType.Calculation;
                    break;
                case EditorMode.Balance:
                    var balanceField = fieldsContext.OutputFieldLookup[((NumericFieldEditor)builder.Editor).SelectedColumn];
                    field.Fields.Add(balanceField);
                    field.Type = CalculationType.RunningBalance;
                    break;
                case EditorMode.Percentage:
                    var percentageField = fieldsContext.OutputFieldLookup[((NumericFieldEditor)builder.Editor).SelectedColumn];                    
                    field.Fields.Add(percentageField);
                    field.Type = CalculationType.Percentage;
                    break;
                case EditorMode.ManagedColumn:
                    field.Type = CalculationType.Managed;
                    break;
                case EditorMode.Rank:
                    field.Type = CalculationType.Ranking;
                    break;                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
                
        /// <summary>
        /// Does the reverse of the build step: it puts the builder in the mode that matches the
        /// stored calculation type. For RunningBalance and Percentage, the stored first field's
        /// position in the offered list picks the matching entry of builder.Fields.
        /// </summary>
        private void LoadVirtualColumn(VirtualColumnBuilderController builder, IList<IOutputField> fields, CalculatedField calculatedField)
        {
            switch (calculatedField.Type)
            {
                case CalculationType.Calculation:                    
                    LoadAtlasFormula(builder, GetAbsoluteFormula(calculatedField.Formula, calculatedField.Fields, fields));
                    break;
                case CalculationType.Managed:
                    ChangeBuilderMode(builder, EditorMode.ManagedColumn);
                    break;
                case CalculationType.RunningBalance:
                    Service.LoadNumericColumn(builder, EditorMode.Balance, builder.Fields[fields.IndexOf(calculatedField.Fields[0])]);
                    break;
                case CalculationType.Percentage:
                    Service.LoadNumericColumn(builder, EditorMode.Percentage, builder.Fields[fields.IndexOf(calculatedField.Fields[0])]);
                    break;
                case CalculationType.Ranking:
                    ChangeBuilderMode(builder, EditorMode.Rank);
                    break;    
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Rewrites each [C n] from a relative index into the stored field list to that field's
        /// index in the offered list. Example: relativeFields [C, A] over offered [A, B, C] turns
        /// "[C0]+[C1]" into "[C2]+[C0]". A stored field that isn't offered becomes [C-1]. An n
        /// beyond relativeFields makes the list indexer throw.
        /// </summary>
        private static string GetAbsoluteFormula(string relativeFormula, List<IOutputField> relativeFields, IList<IOutputField> absoluteOutputFields)
        {
            return Regex.Replace(relativeFormula, @"\[C(?<relIndex>\d+)\]", m =>
            {
                var relativeIndex = int.Parse(m.Groups["relIndex"].Value);
                var index = absoluteOutputFields.IndexOf(relativeFields[relativeIndex]);
                return $"[C{index}]";                
            });
        }
            
        private void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode mode)
        {
            Service.ChangeBuilderMode(builder, mode);
        }

        private void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
        {
            Service.LoadAtlasFormula(builder, atlasFormula);
        }

        /// <summary>
        /// Fetched from the Factory on every access instead of being cached.
        /// </summary>
        private IVirtualColumnBuilderActions Service => Factory.Service();

        /// <summary>
        /// Leaves out the column being edited, compared by reference, so it isn't offered as an
        /// input to itself.
        /// </summary>
        private static IEnumerable<IOutputField> GetOutputFieldsExcept(NewClientQuery query, CalculatedField calculatedField)
        {
            return query.OutputFields.Where(outputField => outputField != calculatedField);
        }

        /// <summary>
        /// The label editor stays hidden and the current label is kept. The modes are set before
        /// loading so the stored calculation type has a mode to switch to.
        /// </summary>
        public void EditVirtualColumn(NewClientQuery query, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback)
        {
            var builder = Factory.GetVirtualColumnBuilder();
            builder.Title = "Edit Virtual Column";
            builder.IsShowColumnLabelEditor = false;
            builder.ColumnLabel = field.CustomLabel;

            var service = Factory.Service();
            service.Initialize(builder);
            var fieldsContext = new OutputFieldsContext(Factory, GetOutputFieldsExcept(query, field));
            service.LoadFields(builder, fieldsContext.OutputFieldNodes);
            var hasManagedColumnSupport = Atlas.State.IsManagedColumnSupported;
            service.SetBuilderVirtualColumnModes(builder, hasManagedColumnSupport);
            LoadVirtualColumn(builder, fieldsContext.OutputFields, field);
            // Takes the connection of the first sub-query, or null if the query has none. It is
            // used later to build the display label.
            var connectionName = query.Queries.Select(q => q.ConnectionName).FirstOrDefault();

            showDialogParameter.SetViewModel(builder).SetTitle("Edit Virtual Column").CloseOnEscape(false);
            // The closure keeps the builder and the fields context, so the result is read from the
            // same state the dialog edited.
            showDialogParameter.CloseAction = () => BuildVirtualColumn(connectionName, field, okCallback, builder, fieldsContext);
            
            // OK closes the dialog, and the close action then reads the result.
            builder.OKCallback = showDialogParameter.Close;
        }

        /// <summary>
        /// A new column starts in Text mode with the label editor shown. This path sets no
        /// virtual-column modes.
        /// </summary>
        public void NewVirtualColumn(NewClientQuery query, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback)
        {
	        var builder = Factory.GetVirtualColumnBuilder();
            builder.Title = "Add Virtual Column";
            builder.IsShowColumnLabelEditor = true;
            builder.ColumnLabel = field.CustomLabel;

            var service = Factory.Service();
            service.Initialize(builder);
	        var fieldsContext = new OutputFieldsContext(Factory, GetOutputFieldsExcept(query, field));
            service.LoadFields(builder, fieldsContext.OutputFieldNodes);
	        // Text is the starting editor for a column that has no stored definition yet.
	        service.ChangeBuilderMode(builder, EditorMode.Text);	        
            var connectionName = query.Queries.Select(q => q.ConnectionName).FirstOrDefault();

            showDialogParameter.SetViewModel(builder).SetTitle("Add Virtual Column").CloseOnEscape(false);
            showDialogParameter.CloseAction = () => BuildVirtualColumn(connectionName, field, okCallback, builder, fieldsContext);
            builder.OKCallback = showDialogParameter.Close;
        }

        /// <summary>
        /// Edits the query's cell formula over all output fields. The edited column isn't excluded
        /// here, since no column is being defined.
        /// </summary>
        public void EditFormula(NewClientQuery query, ShowDialogParameter showDialogParameter, Action<string, List<IOutputField>> okCallback)
        {
            var builder = Factory.GetVirtualColumnBuilder();
            builder.Title = "Cell Formula";
            builder.IsShowColumnLabelEditor = false;

            var service = Factory.Service();
            service.Initialize(builder);
            var fieldsContext = new OutputFieldsContext(Factory, query.OutputFields);
            service.LoadFields(builder, fieldsContext.OutputFieldNodes);
            // The virtual SQL column mode is allowed for every host except RelationalSql.
            var hasVirtualSqlColumnSupport = Atlas.AtlasAddIn.HostApplicationType != HostAppType.RelationalSql;            
            service.SetBuilderFormulaModes(builder, query.Formula.FormulaType, hasVirtualSqlColumnSupport);            
            // The stored formula is relative to UsedFields, so it is made absolute before it is
            // shown.
            LoadAtlasFormula(builder, GetAbsoluteFormula(query.Formula.Formula, query.Formula.UsedFields, fieldsContext.OutputFields));            
            
            showDialogParameter.CloseAction = () =>
            {
                // A dialog that is cancelled or otherwise not accepted leaves the query unchanged
                // and skips the callback.
                if (builder.DialogResult)
                {
                    var formula = ((FormulaEditorBase)builder.Editor).GetAtlasFormula(fieldsContext.GetRelativeIndex);                    
                    // These are filled by the GetAtlasFormula call just above, in the same order
                    // as the formula's [C n] indices.
                    var fields = fieldsContext.UsedOutputFields;
                    okCallback(formula, fields);
                }                
            };

            showDialogParameter.SetViewModel(builder).SetTitle("Cell Formula").CloseOnEscape(false);            
            builder.OKCallback = showDialogParameter.Close;
        }
        /// <summary>
        /// Applies the dialog's result only when it was accepted. The label is set first because
        /// the display label is derived from it for the query's connection. The field is then built
        /// and handed to the callback.
        /// </summary>
        private void BuildVirtualColumn(string connectionName, CalculatedField field, Action<CalculatedField> okCallback, VirtualColumnBuilderController builder, OutputFieldsContext fieldsContext)
        {
            if (builder.DialogResult)
            {
                field.CustomLabel = builder.ColumnLabel;
                field.CustomDisplayLabel = Atlas.GetColumnLabel(connectionName, field.CustomLabel);

                BuildVirtualColumn(builder, field, fieldsContext);
                okCallback(field);
            }
        }
    }
}
