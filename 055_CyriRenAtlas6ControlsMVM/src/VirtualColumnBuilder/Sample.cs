/*
 * Supplies ready-made view models, loaded with fixed fields and formulas, for design-time or test
 * use. One lazily built controller holds sample fields and is reused by every property, so reading
 * `TextFormula`, `LinkFormula` or a mode-specific editor reloads or switches that same controller.
 * Properties that return editors and variables reach into the controller after `TextFormula` has
 * loaded its formula.
 */
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder
{
    public class Sample
    {
        /// <summary>
        /// Returns a new `Sample` on every read; nothing is cached across reads.
        /// </summary>
        public static Sample Instance => new Sample();

        /// <summary>
        /// Uses a virtual column factory with no dialog delegate and the managed column included.
        /// </summary>
        public IFactory Factory = VirtualColumnBuilder.Factory.CreateVirtualColumnFactory(null, new ApplicationState(), true);

        public IVirtualColumnBuilderActions Service => Factory.Service();

        /// <summary>
        /// Every read loads the text formula into the shared `FormulaBuilder` again, replacing
        /// whatever was loaded before.
        /// </summary>
        public VirtualColumnBuilderController TextFormula
        {
            get
            {
                var builder = FormulaBuilder;
                Service.LoadAtlasFormula(builder, "'@[C0] = %[C1]{#} = %([C5]+[C6]) :: %(sum([C6]*[C5])){dd/mm/yyyy} Done'");
                return builder;
            }
        }

        /// <summary>
        /// Sets the label-editor flag on the shared builder and returns this instance, so it can be
        /// chained before another property.
        /// </summary>
        public Sample WithColumnName
        {
            get
            {
                FormulaBuilder.IsShowColumnLabelEditor = true;
                return this;
            }
        }

        public VirtualColumnBuilderController LinkFormula
        {
            get
            {
                var builder = FormulaBuilder;
                Service.LoadAtlasFormula(builder, "'@[C0] = %[C1]{#} %%%http://%([C5]+[C6]) :: %(sum([C6]*[C5])){dd/mm/yyyy} Done'");
                return builder;
            }
        }

        private VirtualColumnBuilderController _builder;

        /// <summary>
        /// Built on first read and then loaded with the sample fields, so column references in the
        /// formulas can resolve against them.
        /// </summary>
        public VirtualColumnBuilderController FormulaBuilder
        {
            get
            {
                if (_builder == null)
                {
                    _builder = new VirtualColumnBuilderController("Add Virtual Column",
                                                                  Factory,
                                                                  Service,
                                                                  EditorModeViewModel.VirtualColumnValues(true));
                    Service.LoadFields(_builder, OutputFieldNode.GetSamples(Factory.ApplicationState()));
                }

                return _builder;
            }
        }

        /// <summary>
        /// Goes through `FormulaEditor`, which reads `TextFormula`, so this also reloads the text
        /// formula.
        /// </summary>
        public FormulaTextEditor FormulaTextEditor => FormulaEditor.EditorNavigation.Editor;

        public FormulaEditor FormulaEditor => (FormulaEditor)TextFormula.Editor;

        public URLFormulaEditor URLFormulaEditor => (URLFormulaEditor)LinkFormula.Editor;

        /// <summary>
        /// These fixed indexes (0, 1 and 3) depend on the order of `Variables` produced by loading
        /// the text formula. Changing that formula can break the casts.
        /// </summary>
        public ColumnVariable TextFormulaLabelVariable => (ColumnVariable)FormulaTextEditor.Variables[0];

        public ColumnVariable TextFormulaValueVariable => (ColumnVariable)FormulaTextEditor.Variables[1];

        public EditorVariable TextFormulaEditorVariable => (EditorVariable)FormulaTextEditor.Variables[3];

        public ColumnVariable ValueFormulaColumn => (ColumnVariable)TextFormulaEditorVariable.NestedEditor.Variables[0];

        public CustomFormat CustomFormat => TextFormulaEditorVariable.Formatting;

        /// <summary>
        /// One function editor instance whose insert callback does nothing. `FunctionEditor` and
        /// `WithoutSelectedFunction` both change its selection.
        /// </summary>
        private FunctionEditorViewModel _functionEditor = new FunctionEditorViewModel((f, callback) => new FunctionViewModel(f, callback), _ => { });

        /// <summary>
        /// Switches the shared builder to Balance mode before casting its editor.
        /// `PercentageEditor` switches the same builder to Percentage mode.
        /// </summary>
        public NumericFieldEditor RunningBalanceEditor
        {
            get
            {
                var builder = FormulaBuilder;
                Factory.Service().ChangeBuilderMode(builder, EditorMode.Balance);
                return (NumericFieldEditor)builder.Editor;
            }
        }

        public NumericFieldEditor PercentageEditor
        {
            get
            {
                var builder = FormulaBuilder;
                Factory.Service().ChangeBuilderMode(builder, EditorMode.Percentage);
                return (NumericFieldEditor)builder.Editor;
            }
        }

        public FunctionEditorViewModel FunctionEditor
        {
            get
            {
                // `FirstOrDefault` leaves no selection when the function list is empty.
                _functionEditor.SelectedFunction = _functionEditor.Functions.FirstOrDefault();
                return _functionEditor;
            }
        }

        public FunctionEditorViewModel WithoutSelectedFunction
        {
            get
            {
                _functionEditor.SelectedFunction = null;
                return _functionEditor;
            }
        }
    }
}
