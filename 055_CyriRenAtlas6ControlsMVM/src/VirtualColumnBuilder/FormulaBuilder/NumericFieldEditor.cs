/*
 * Editor for a virtual column that is based on one numeric field chosen by the user. At
 * construction it copies the builder's available fields, keeping only those whose field is
 * numeric. The selected column drives validation, and mode changes are ignored.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class NumericFieldEditor : ViewModelBase, IVirtualColumnEditor
    {
        public NumericFieldEditor(string title, VirtualColumnBuilderController builder)
        {
            this.Title = title;
            this.Builder = builder;
            // ToList takes a snapshot, so fields the builder loads after this editor is created do
            // not appear here.
            this.AvailableFields = Builder.AvailableFields.Where(f => f.Field.IsNumeric).ToList();
        }

        private VirtualColumnBuilderController Builder
        {
            get;
            set;
        }

        public string Title
        {
            get;
        }

        public List<OutputFieldNodeView> AvailableFields
        {
            get;
            set;
        }

        private OutputFieldNode _SelectedColumn;
        public OutputFieldNode SelectedColumn
        {
            get
            { return _SelectedColumn; }
            set
            { Set(() => this.SelectedColumn, ref _SelectedColumn, value); }
        }

        public void OnEditorModeChanged(EditorMode oldMode, EditorMode newMode)
        {
        }

        /// <summary>
        /// Returns null once a column is selected; otherwise it returns the message the builder
        /// shows.
        /// </summary>
        public string GetError()
        {
            if (SelectedColumn != null)
                return null;

            return "Must select a column";
        }
    }
}
