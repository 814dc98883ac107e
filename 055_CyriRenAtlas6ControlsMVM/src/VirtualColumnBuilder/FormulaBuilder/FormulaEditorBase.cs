/*
 * Provides the shared base for formula editors, bridging the editors to the builder controller's
 * field list. It tracks which text editor has focus and keeps each editor's IsFocused flag in step
 * with that choice. Derived classes supply the root editors and the formula text. GetAllEditors
 * flattens every root's editor tree, and FindEditor searches that flattened tree by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;


namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
	public abstract class FormulaEditorBase : ViewModelBase,IFormulaTextEditorNavigationHost , IVirtualColumnEditor
	{
		protected FormulaEditorBase(VirtualColumnBuilderController builder)
		{
		    Builder = builder;
		}

        private VirtualColumnBuilderController Builder { get; }

        public FormulaTextEditor FocusedEditor
		{
			get { return _focusedEditor; }
			// Clears the flag on the previous editor before storing the new one and setting its
			// flag. If the same editor is assigned again, it ends up focused.
			set
			{
				FormulaTextEditor old = _focusedEditor;
				if (old != null)
				{
					old.IsFocused = false;
				}
				Set(() => FocusedEditor, ref _focusedEditor, value);
				if (value != null)
				{
					value.IsFocused = true;
				}
			}
		}

	    public ObservableCollection<OutputFieldNodeView> AvailableFields => Builder.AvailableFields;

		/// <summary>
		/// Indexes straight into the builder's field list, so an out-of-range columnIndex fails in
		/// that list.
		/// </summary>
		public OutputFieldNode GetField(int columnIndex)
	    {
	        return Builder.Fields[columnIndex];
	    }

	    public int GetFieldIndex(OutputFieldNode field)
	    {
	        return Builder.Fields.IndexOf(field);
	    }

	    private FormulaTextEditor _focusedEditor;

        public abstract string AtlasFormula { get; }

		public abstract string GetAtlasFormula();
		public abstract string GetAtlasFormula(Func<ColumnVariable, int> getColumnIndex);
		public abstract string GetError();

		/// <summary>
		/// Raises a change notification for AtlasFormula so bindings re-read it, which recomputes
		/// the formula in derived classes.
		/// </summary>
		public void InvalidateAtlasFormula()
		{
			RaisePropertyChanged(()=>AtlasFormula);
		}


		public void OnEditorModeChanged(EditorMode oldMode,EditorMode newMode)
		{
		}

	    /// <summary>
	    /// Uses First, so an id that matches no editor throws InvalidOperationException rather than
	    /// returning null.
	    /// </summary>
	    public FormulaTextEditor FindEditor(string editorId)
	    {
	        return GetAllEditors().First(e => e.Id == editorId);
	    }

	    /// <summary>
	    /// Lazily walks the roots, yielding each root's own editor tree in order; nothing is
	    /// enumerated until the caller iterates.
	    /// </summary>
	    public IEnumerable<FormulaTextEditor> GetAllEditors()
	    {
	        IEnumerable<FormulaTextEditor> roots = GetRootEditors();
	        foreach (var editor in roots.SelectMany(e => e.GetAllEditors()))
	            yield return editor;
	    }

	    protected abstract IEnumerable<FormulaTextEditor> GetRootEditors();
	}

}
