/*
 * Exposes a single root text editor, created by the factory's navigation object, as a formula
 * editor for the virtual column builder. The title and the final formula text both depend on the
 * root editor's current syntax. Raw and value formulas pass the editor's formula through
 * unchanged. Inner text is wrapped in single quotes. Any other syntax, including the nested value
 * formula, yields an empty string.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;


namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public class FormulaEditor : FormulaEditorBase
	{
		/// <summary>
		/// The navigation is created here with this instance as its host, so it exists before any
		/// caller can read EditorNavigation.
		/// </summary>
		public FormulaEditor(VirtualColumnBuilderController builder, IFactory factory) : base(builder)
		{
		    EditorNavigation = factory.CreateEditorNavigation(this);
		}

        public FormulaTextEditorNavigation EditorNavigation { get; }

	    /// <summary>
	    /// Only the navigation's current root editor is returned; nested editors are reached
	    /// through it by the base class's GetAllEditors.
	    /// </summary>
	    protected override IEnumerable<FormulaTextEditor> GetRootEditors()
	    {
	        return new[] { EditorNavigation.Editor };
	    }

	    public override string AtlasFormula => GetAtlasFormula();

		public string Title
		{
			get
			{
				// Maps each of the four known syntaxes to a heading; any other syntax value throws
				// ArgumentOutOfRangeException.
				switch (EditorNavigation.Editor.Syntax)
				{
					case EditorSyntax.InnerTextFormat:
						return "TEXT EXPRESSION";
					case EditorSyntax.ValueFormula:
						return "CALCULATION";
					case EditorSyntax.NestedValueFormula:
						return "NESTED CALCULATION  ";
					case EditorSyntax.RawFormula:
						return "ATLAS FORMULA EXPRESSION";
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public override string GetAtlasFormula()
		{
			switch (EditorNavigation.Editor.Syntax)
			{
				case EditorSyntax.RawFormula:
					return EditorNavigation.Editor.GetAtlasFormula();
				case EditorSyntax.InnerTextFormat:
					// Text formats are quoted so the result reads as a string literal, e.g. editor
					// text abc becomes 'abc'.
					return $"'{EditorNavigation.Editor.GetAtlasFormula()}'";
				case EditorSyntax.ValueFormula:
					return EditorNavigation.Editor.GetAtlasFormula();
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Mirrors the parameterless overload, but passes getColumnIndex down so the root editor
		/// can resolve column variables to indexes.
		/// </summary>
		public override string GetAtlasFormula(Func<ColumnVariable, int> getColumnIndex)
		{
			switch (EditorNavigation.Editor.Syntax)
			{
				case EditorSyntax.RawFormula:
					return EditorNavigation.Editor.GetAtlasFormula(getColumnIndex);
				case EditorSyntax.InnerTextFormat:
					return $"'{EditorNavigation.Editor.GetAtlasFormula(getColumnIndex)}'";
				case EditorSyntax.ValueFormula:
					return EditorNavigation.Editor.GetAtlasFormula(getColumnIndex);
				default:
					return string.Empty;
			}
		}

		public override string GetError()
		{
			return EditorNavigation.Editor.Error;
		}
	}
}
