/*
 * Acts as the entry point for user actions on the virtual column builder. Each action is delegated
 * to the text editor, variable, copy/paste, virtual column or formula operation services. Almost
 * every change then clears the error on the builder returned by the factory. The exception is
 * formula loading, which sets the error from the editor instead, so syntax errors are shown only
 * after a load or an explicit syntax check. Handle dispatches typed actions. Initialize and mode
 * changes work for any editor type, and the remaining actions require a formula editor.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Actions;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;


namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
	public class VirtualColumnBuilderActions : IVirtualColumnBuilderActions
	{
		public VirtualColumnBuilderActions(IFactory factory, IFormulaTextEditorOperations textEditorOperations, CopyPasteOperations copyPasteOperations,
			IVariableOperations variableOperations, IVirtualColumnOperations virtualColumnOperations,IAtlasFormulaOperations atlasFormulaOperations)
		{
			Factory = factory;
			TextEditorOperations = textEditorOperations;
			CopyPasteOperations = copyPasteOperations;
			VariableOperations = variableOperations;
			VirtualColumnOperations = virtualColumnOperations;
			AtlasFormulaOperations = atlasFormulaOperations;
		}

		private IFactory Factory { get; }
		private IVariableOperations VariableOperations { get; }
		private CopyPasteOperations CopyPasteOperations { get; }
		private IVirtualColumnOperations VirtualColumnOperations { get; }
		private IAtlasFormulaOperations AtlasFormulaOperations { get; set; }
		private IFormulaTextEditorOperations TextEditorOperations { get; }


		/// <summary>
		/// Initialize and mode changes are handled before the editor type check, because they
		/// replace or reset the editor itself.
		/// </summary>
		public void Handle(VirtualColumnBuilderController builder, AppActionBase action)
		{
			if (action is InitializeAction)
			{
				Initialize(builder);
				return;
			}

			if (action is ChangeEditorModeAction)
			{
				ChangeBuilderMode(builder, ((ChangeEditorModeAction)action).Mode);
				return;
			}

			FormulaEditorBase formulaEditor = builder.Editor as FormulaEditorBase;
			if (formulaEditor != null)
			{
				HandleFormulaEditorAction(builder, action, formulaEditor);
				return;
			}

			// Any editor that is not a FormulaEditorBase cannot handle the remaining actions.
			throw new NotSupportedException($"Unsupported action for editor type {builder.Editor.GetType().Name}");
		}

		private void HandleFormulaEditorAction(VirtualColumnBuilderController builder, AppActionBase action,
			FormulaEditorBase formulaEditor)
		{

			if (action is ChangeTextAction)
			{
				var changeTextAction = (ChangeTextAction)action;
				var editorText = changeTextAction.Text;
				var editorId = changeTextAction.EditorId;
				// The action names its target by id; an unknown id throws from FindEditor.
				var editor = formulaEditor.FindEditor(editorId);
                
                ChangeEditorText(editor, editorText);
                return;
			}

			if (action is LoadAtlasFormulaAction)
			{
				LoadAtlasFormula(builder, action.Cast<LoadAtlasFormulaAction>().Formula);
				return;
			}

			if (action is LoadFieldsAction)
			{
				LoadFields(
					builder,
					action.Cast<LoadFieldsAction>().Fields
					);
				return;
			}

			if (action is AddFieldAction)
			{
				var addFieldAction = action.Cast<AddFieldAction>();
				var editor = formulaEditor.FindEditor(addFieldAction.EditorId);
			    TextEditorOperations.InsertFieldAtEditorSelection(formulaEditor, editor, addFieldAction.SelectionText, addFieldAction.ColumnIndex);
				return;
			}

			// Only four action types are handled here; anything else reaching a formula editor
			// throws.
			throw new NotSupportedException("Unsupported action");
		}

		public IList<OutputFieldNodeView> GetAvailableFields(FormulaTextEditor editor)
		{
		    return editor.Navigation.Host.AvailableFields;
		}

		public void SetBuilderFormulaModes(VirtualColumnBuilderController builder, FormulaType formulaType, bool linkSupported)
		{
			// A value formula offers only the Value mode. A select formula offers Text, plus Link
			// when linkSupported is true.
			switch (formulaType)
			{
				case FormulaType.ValueFormula:
					builder.Modes = new[] { EditorModeViewModel.Value };
					break;
				case FormulaType.SelectFormula:
					builder.Modes = linkSupported ?
						new[] { EditorModeViewModel.Text, EditorModeViewModel.Link } :
						new[] { EditorModeViewModel.Text };
					break;
				default:
					throw new NotSupportedException("Unsupported formula type");
			}
		}

		public void SetBuilderVirtualColumnModes(VirtualColumnBuilderController builder, bool isManagedColumnSupported)
		{
			builder.Modes = EditorModeViewModel.VirtualColumnValues(isManagedColumnSupported);
		}

		public void InsertFunctionCommand(FormulaTextEditor editor)
		{
			// The dialog parameter is created first so the callback closure can close the same
			// dialog after inserting the chosen function's usage text.
			var dialogParameter = ShowDialogParameter.CreatePaneModal(null);
			var vm = Factory.FunctionEditor(
			    str =>
			    {
			        TextEditorOperations.InsertTextIntoSelection(editor, str);
			        dialogParameter.Close();
			        ResetBuilderErrors();
			    });
			
			dialogParameter.SetViewModel(vm);
			Factory.ShowDialog(dialogParameter);
		}

	    /// <summary>
	    /// Re-parses the root editor's own formula into the builder; because LoadAtlasFormula
	    /// copies the editor's error onto the builder, this is how syntax errors surface.
	    /// </summary>
	    public void CheckEditorSyntax(FormulaTextEditor rootEditor)
		{
			var builder = Factory.GetVirtualColumnBuilder();
			// Assumes the editor's navigation host is a FormulaEditorBase; another host type
			// throws InvalidCastException.
			var text = ((FormulaEditorBase)rootEditor.Navigation.Host).GetAtlasFormula();
			LoadAtlasFormula(builder, text);
		}

	    /// <summary>
	    /// Text abc becomes 'abc'; existing quotes inside the text are left as they are.
	    /// </summary>
	    public void SurroundEditorTextWithQuotes(FormulaTextEditor editor)
	    {
	        ChangeEditorText(editor, $"'{editor.Text}'");
	    }

	    /// <summary>
	    /// Replaces the builder's fields, then clears any stale error.
	    /// </summary>
	    public void LoadFields(VirtualColumnBuilderController builder, IEnumerable<OutputFieldNode> fields)
		{
			builder.LoadFields(fields);
			ResetBuilderErrors();
		}

		/// <summary>
		/// Unlike the other methods, this one leaves the error set by the newly loaded editor
		/// instead of clearing it.
		/// </summary>
		public void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
		{
			AtlasFormulaOperations.LoadAtlasFormula(builder,atlasFormula);
			builder.Error = builder.Editor.GetError();
		}

		/// <summary>
		/// Undo and redo only clear the error here; the text state is not touched by these methods.
		/// </summary>
		public void Undo()
		{
			ResetBuilderErrors();
		}

		public void Redo()
		{
			ResetBuilderErrors();
		}

	    public void ChangeEditorText(FormulaTextEditor editor,string text)
	    {
	        // The editor text is replaced through the text editor service with the flag set to
	        // true, and the error is cleared afterwards.
	        TextEditorOperations.SetEditorText(editor, text, true);
	        ResetBuilderErrors();
	    }

	    public void InsertNestedExpression(FormulaTextEditor editor)
		{
            TextEditorOperations.InsertNestedExpression(editor);
			ResetBuilderErrors();
		}

		public void InsertTextIntoSelection(FormulaTextEditor editor,string text)
		{
			TextEditorOperations.InsertTextIntoSelection(editor,text);
			ResetBuilderErrors();
		}

	    public void InsertSurroundingParenthesis(FormulaTextEditor editor)
	    {
	        TextEditorOperations.InsertSurroundingParenthesis(editor);
	        ResetBuilderErrors();

	    }

	    /// <summary>
	    /// Routes the field to whichever editor the field's builder currently holds: formula
	    /// editors insert it at the selection, and numeric editors take it as their selected
	    /// column.
	    /// </summary>
	    public void InsertFieldInSelection(OutputFieldNodeView field)
		{
			var formulaEditor = field.Builder.Editor as FormulaEditorBase;
			var numericEditor = field.Builder.Editor as NumericFieldEditor;

			if (formulaEditor != null)
			{
				TextEditorOperations.InsertFieldInSelection(formulaEditor,field);
			}
			else if (numericEditor != null)
			{
				NumericEditor_InsertFieldInSelection(numericEditor, field);
			}
			else
			{
                throw new NotSupportedException($"Unsupported action for editor type {field.Builder.Editor.GetType().Name}");
			}
            ResetBuilderErrors();
        }

        private void NumericEditor_InsertFieldInSelection(NumericFieldEditor editor, OutputFieldNodeView field)
        {

            editor.SelectedColumn = field.Field;
        }

        public void ActivateEditor(FormulaTextEditor editor)
		{
			TextEditorOperations.ActivateEditor(editor);
		}

		public void ChangeVariableField(ColumnVariable variable, OutputFieldNode field)
		{
			VariableOperations.ChangeVariableField(variable, field);
			ResetBuilderErrors();
		}

		public void SetVariableFormat(CustomFormat customFormat,string value)
		{
			VariableOperations.SetVariableFormat(customFormat,value);
			ResetBuilderErrors();
		}

		public void SetOperatorValue(ColumnVariable variable,TextOperator value)
		{
			VariableOperations.SetOperatorValue(variable,value);
			ResetBuilderErrors();
		}

		public void EditNestedEditor(EditorVariable editorVariable)
		{
			TextEditorOperations.EditNestedEditor(editorVariable);
			ResetBuilderErrors();
		}

		public void NavigateToParentEditor(FormulaTextEditor editor)
		{
			TextEditorOperations.NavigateToParentEditor(editor);
			ResetBuilderErrors();
		}

		/// <summary>
		/// Copying does not change any editor, so errors are left as they are.
		/// </summary>
		public CopyData Copy(FormulaTextEditor editor)
		{
			return CopyPasteOperations.Copy(editor);
		}

		public void Paste(FormulaTextEditor editor,CopyData data)
		{
			CopyPasteOperations.Paste(editor,data);
			ResetBuilderErrors();
		}

		public void PasteText(FormulaTextEditor editor,string text)
		{
			CopyPasteOperations.PasteText(editor, text);
			ResetBuilderErrors();
		}

		public void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value)
		{
			VirtualColumnOperations.ChangeBuilderMode(builder,value);
			ResetBuilderErrors();
		}

	    public void Initialize(VirtualColumnBuilderController builder)
	    {
	        // Starts from an empty quoted string, i.e. a text formula. The reset then clears any
	        // error the load produced.
	        LoadAtlasFormula(builder,"''");
	        ResetBuilderErrors();
	    }

        /// <summary>
        /// ChangeBuilderMode must run first so the builder holds the new editor. The mode must
        /// produce a NumericFieldEditor, or the cast throws.
        /// </summary>
        public void LoadNumericColumn(VirtualColumnBuilderController builder, EditorMode mode,
	        OutputFieldNode numericField)
	    {
	        ChangeBuilderMode(builder,mode);
	        ((NumericFieldEditor)builder.Editor).SelectedColumn = numericField;
	        ResetBuilderErrors();
	    }

	    /// <summary>
	    /// Clears the error on the builder the factory returns, not on a builder passed in by the
	    /// caller.
	    /// </summary>
	    private void ResetBuilderErrors()
		{
			Factory.GetVirtualColumnBuilder().Error =  "";
		}
	}
}
