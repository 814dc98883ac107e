/*
 * Builds and caches the object graph behind the virtual column and cell formula builders. A
 * private constructor, reached through two static creation methods, records the mode flags and
 * dialog delegate, then assembles the shared actions service from lazily created operation
 * objects. Each operation getter builds its object on first call and returns the same instance
 * after that, so every consumer shares one instance per factory. Controllers, editors, variables
 * and view models built later take the factory itself and its `Service()` result, which ties them
 * to the same operations and `ApplicationState`.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder
{
    public class Factory : IFactory
    {
        private readonly IVirtualColumnBuilderActions _service;
        private VirtualColumnBuilderController _virtualColumnBuilder;
        private IVirtualColumnOperations _virtualColumnOperations;
        private IAtlasFormulaOperations _atlasFormulaOperations;
        private CopyPasteOperations _copyPasteOperations;
        private IDataOperations _dataOperations;
        private IFormulaTextEditorOperations _formulaEditorOps;
        private readonly ApplicationState _applicationState;
        private IVariableOperations _variableOperations;

        /// <summary>
        /// Virtual column mode: the cell formula flag is false, and the caller decides whether the
        /// managed column mode is offered.
        /// </summary>
        public static Factory CreateVirtualColumnFactory(ShowDialogDelegate showDialogAction,
                                                         ApplicationState state,
                                                         bool includeManagedColumn)
        {
            return new Factory(false, includeManagedColumn, showDialogAction, state);
        }

        /// <summary>
        /// Cell formula mode never offers the managed column, because the second constructor
        /// argument is fixed to false.
        /// </summary>
        public static Factory CreateCellFormulaFactory(ShowDialogDelegate showDialogAction,
                                                       ApplicationState state)
        {
            return new Factory(true, false, showDialogAction, state);
        }

        /// <summary>
        /// Each operation object receives `this` before `_service` is assigned, so `Service()`
        /// returns null while those objects are being constructed.
        /// </summary>
        private Factory(bool cellFormulaBuilder,
                        bool includeManagedColumn,
                        ShowDialogDelegate showDialogAction,
                        ApplicationState applicationState)
        {
            _applicationState    = applicationState;
            CellFormulaBuilder   = cellFormulaBuilder;
            IncludeManagedColumn = includeManagedColumn;
            ShowDialogAction     = showDialogAction;
            // Argument order sets creation order: `FormulaTextEditorOperations()` runs first,
            // `CopyPasteOperations()` then creates `DataOperations`, and later getters reuse the
            // cached instances. For example, `VirtualColumnOperations()` finds the editor and
            // variable operations already built and creates only `AtlasFormulaOperations`.
            _service = new VirtualColumnBuilderActions(this,
                                                       FormulaTextEditorOperations(),
                                                       CopyPasteOperations(),
                                                       VariableOperations(),
                                                       VirtualColumnOperations(),
                                                       AtlasFormulaOperations());
        }

        public bool CellFormulaBuilder { get; }

        public bool IncludeManagedColumn { get; }

        public ShowDialogDelegate ShowDialogAction { get; }

        /// <summary>
        /// The `??` assignment creates the object on the first call only; later calls return the
        /// cached field.
        /// </summary>
        private IVirtualColumnOperations VirtualColumnOperations()
        {
            return _virtualColumnOperations ?? (_virtualColumnOperations = CreateVirtualColumnOperations());
        }

        private IVirtualColumnOperations CreateVirtualColumnOperations()
        {
            return new VirtualColumnOperations(this,
                                               FormulaTextEditorOperations(),
                                               VariableOperations(),
                                               AtlasFormulaOperations());
        }

        private IAtlasFormulaOperations AtlasFormulaOperations()
        {
            return _atlasFormulaOperations ?? (_atlasFormulaOperations = CreateAtlasFormulaOperations());
        }

        private IAtlasFormulaOperations CreateAtlasFormulaOperations()
        {
            return new AtlasFormulaOperations(this, FormulaTextEditorOperations(), VariableOperations());
        }

        /// <summary>
        /// Public getters such as this one share the cached instance with everything the
        /// constructor wired up.
        /// </summary>
        public CopyPasteOperations CopyPasteOperations()
        {
            return _copyPasteOperations ?? (_copyPasteOperations = CreateCopyPasteOperations());
        }

        private CopyPasteOperations CreateCopyPasteOperations()
        {
            return new CopyPasteOperations(DataOperations(), FormulaTextEditorOperations());
        }

        public IDataOperations DataOperations()
        {
            return _dataOperations ?? (_dataOperations = CreateDataOperations());
        }

        private IDataOperations CreateDataOperations()
        {
            return new DataOperations(this);
        }

        public IFormulaTextEditorOperations FormulaTextEditorOperations()
        {
            return _formulaEditorOps ?? (_formulaEditorOps = CreateFormulaTextEditorOperations());
        }

        private FormulaTextEditorOperations CreateFormulaTextEditorOperations()
        {
            return new FormulaTextEditorOperations(this);
        }

        /// <summary>
        /// Caches the first controller it builds, so every later call returns that same controller
        /// whatever state it is in. The `CellFormulaBuilder` flag picks the Formula builder or the
        /// Virtual Column builder.
        /// </summary>
        public VirtualColumnBuilderController GetVirtualColumnBuilder()
        {
            if (_virtualColumnBuilder != null)
            {
                return _virtualColumnBuilder;
            }

            if (CellFormulaBuilder)
            {
                _virtualColumnBuilder = CreateFormulaBuilder();
            }
            else
            {
                _virtualColumnBuilder = CreateVirtualColumnBuilder(IncludeManagedColumn);
            }

            return _virtualColumnBuilder;
        }

        public IVirtualColumnBuilderActions Service()
        {
            return _service;
        }

        public FormulaTextEditorNavigation CreateEditorNavigation(IFormulaTextEditorNavigationHost builder)
        {
            return new FormulaTextEditorNavigation(builder, this);
        }

        /// <summary>
        /// Per-factory counter that gives each editor a distinct name: the first is "Editor0", the
        /// next "Editor1", and so on, because of the post-increment.
        /// </summary>
        private int editorInstanceCounter { get; set; }

        /// <summary>
        /// Each call creates a new editor linked to the given parent and syntax, and wires it to
        /// the shared service.
        /// </summary>
        public FormulaTextEditor CreateEditor(FormulaTextEditorNavigation navigation,
                                              FormulaTextEditor parentEditor,
                                              EditorSyntax editorSyntax)
        {
            return new FormulaTextEditor($"Editor{editorInstanceCounter++}",
                                         navigation,
                                         Service())
            {
                ParentEditor = parentEditor,
                Syntax = editorSyntax
            };
        }

        public FormulaEditor CreateTextFormulaEditor(VirtualColumnBuilderController builder)
        {
            return new FormulaEditor(builder, this);
        }

        /// <summary>
        /// This method and `PercentageEditor` return a new `NumericFieldEditor` on each call and
        /// differ only in the caption they pass.
        /// </summary>
        public NumericFieldEditor RunningBalanceEditor(VirtualColumnBuilderController builder)
        {
            return new NumericFieldEditor("Running balance based on", builder);
        }

        public NumericFieldEditor PercentageEditor(VirtualColumnBuilderController builder)
        {
            return new NumericFieldEditor("Percentage based on", builder);
        }

        /// <summary>
        /// The lambda builds one `FunctionViewModel` per function for the function editor, and
        /// `insertCallback` is passed through to it.
        /// </summary>
        public FunctionEditorViewModel FunctionEditor(System.Action<string> insertCallback)
        {
            return new FunctionEditorViewModel((function, callback) => new FunctionViewModel(function, callback), insertCallback);
        }

        /// <summary>
        /// Forwards to the delegate given at creation, so dialog display stays outside this class.
        /// </summary>
        public void ShowDialog(ShowDialogParameter parameter)
        {
            ShowDialogAction(parameter);
        }

        public OutputFieldNodeView CreateOutputFieldNodeView(VirtualColumnBuilderController builder,
                                                             OutputFieldNode field)
        {
            return new OutputFieldNodeView(builder, field, Service());
        }

        public OutputFieldNode CreateOutputFieldNode(string name, string label, bool isNumeric)
        {
            return new OutputFieldNode(name, label, isNumeric, this.ApplicationState());
        }

        public ColumnVariable CreateColumnVariable(Editor.FormulaTextEditor editor, OutputFieldNode field, int columnIndex)
        {
            return new ColumnVariable(editor, field, columnIndex, Service());
        }

        public ApplicationState ApplicationState()
        {
            return _applicationState;
        }

        public EditorVariable CreateEditorVariable(Editor.FormulaTextEditor editor, Editor.FormulaTextEditor nestedEditor)
        {
            return new EditorVariable(editor, nestedEditor, Service(), this.ApplicationState());
        }

        private VirtualColumnBuilderController CreateVirtualColumnBuilder(string title, IList<EditorModeViewModel> modes)
        {
            return new VirtualColumnBuilderController(title, this, Service(), modes);
        }

        /// <summary>
        /// Virtual column modes come from `EditorModeViewModel.VirtualColumnValues`, which gets the
        /// managed column flag.
        /// </summary>
        private VirtualColumnBuilderController CreateVirtualColumnBuilder(bool includeManagedColumn)
        {
            return CreateVirtualColumnBuilder("Virtual Column", EditorModeViewModel.VirtualColumnValues(includeManagedColumn));
        }

        /// <summary>
        /// Public and uncached: each call builds a new controller with the Text, Value and Link
        /// modes. Only `GetVirtualColumnBuilder` keeps the result.
        /// </summary>
        public VirtualColumnBuilderController CreateFormulaBuilder()
        {
            return CreateVirtualColumnBuilder("Formula", new[]
                                                      {
                                                          EditorModeViewModel.Text, 
                                                          EditorModeViewModel.Value, 
                                                          EditorModeViewModel.Link
                                                      });
        }

        public IVariableOperations VariableOperations()
        {
            return _variableOperations ?? (_variableOperations = CreateVariableOperations());
        }

        private IVariableOperations CreateVariableOperations()
        {
            return new VariableOperations(this, FormulaTextEditorOperations());
        }
    }
}
