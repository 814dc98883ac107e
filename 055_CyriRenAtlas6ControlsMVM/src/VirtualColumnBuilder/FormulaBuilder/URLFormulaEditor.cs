/*
 * Builds a hyperlink column from two formula text editors, one for the label and one for the link
 * target, each with its own navigation created by the factory. The final formula joins the two
 * parts with "%%%" and wraps the result in single quotes. Both editors are reported as roots, and
 * an error from either one blocks the whole column.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class URLFormulaEditor : FormulaEditorBase
    {
        public URLFormulaEditor(VirtualColumnBuilderController builder, IFactory factory)
            : base(builder)
        {
            LabelEditorNavigation = factory.CreateEditorNavigation(this);
            LinkEditorNavigation = factory.CreateEditorNavigation(this);
        }

        public FormulaTextEditorNavigation LabelEditorNavigation
        {
            get;
        }

        public FormulaTextEditorNavigation LinkEditorNavigation
        {
            get;
        }

        protected override IEnumerable<Editor.FormulaTextEditor> GetRootEditors()
        {
            // The order is label first, then link, the same order used to build the formula.
            return new Editor.FormulaTextEditor[] { LabelEditorNavigation.Editor, LinkEditorNavigation.Editor };
        }

        /// <summary>
        /// Recomputed on every read, so it always reflects the current text of both editors.
        /// </summary>
        public override string AtlasFormula => GetAtlasFormula();

        public override string GetAtlasFormula()
        {
            // With a label formula A and a link formula B, this returns 'A%%%B'.
            return $"'{LabelEditorNavigation.Editor.GetAtlasFormula()}%%%{LinkEditorNavigation.Editor.GetAtlasFormula()}'";
        }

        /// <summary>
        /// The same as above, but each editor receives the mapping from column variables to column
        /// indexes.
        /// </summary>
        public override string GetAtlasFormula(Func<Variables.ColumnVariable, int> getColumnIndex)
        {
            return $"'{LabelEditorNavigation.Editor.GetAtlasFormula(getColumnIndex)}%%%{LinkEditorNavigation.Editor.GetAtlasFormula(getColumnIndex)}'";
        }

        public override string GetError()
        {
            // The label's error takes precedence; the link's error is reported only when the label
            // has none.
            return LabelEditorNavigation.Editor.Error ?? LinkEditorNavigation.Editor.Error;
        }
    }
}
