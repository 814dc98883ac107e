/*
 * Switches the builder between editor modes. Formula-based modes load a starting formula, so the
 * formula service builds the matching editor. The balance and percentage modes get editors built
 * by the factory. Rank and managed column modes get new editor instances directly. The builder is
 * told the new mode only after its editor has been replaced.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using System;


namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class VirtualColumnOperations : IVirtualColumnOperations
	{
		public VirtualColumnOperations(IFactory factory,IFormulaTextEditorOperations textEditorOperations, 
			IVariableOperations variableOperations,IAtlasFormulaOperations atlasFormulaOperations)
		{
			Factory = factory;
			TextEditorOperations = textEditorOperations;
			VariableOperations = variableOperations;
			AtlasFormulaOperations = atlasFormulaOperations;
		}

		private IFactory Factory { get; }
		private IFormulaTextEditorOperations TextEditorOperations { get; }
		private IVariableOperations VariableOperations { get; }
		private IAtlasFormulaOperations AtlasFormulaOperations { get; set; }

		private void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
		{
			AtlasFormulaOperations.LoadAtlasFormula(builder,atlasFormula);
		}

		public void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value)
		{
			switch (value)
			{
				// Value starts empty, Text starts with an empty quoted string, and Link starts
				// from a fixed quoted template.
				case EditorMode.Value:
					LoadAtlasFormula(builder,"");
					break;
				case EditorMode.Text:
					LoadAtlasFormula(builder,"''");
					break;
				case EditorMode.Link:
					LoadAtlasFormula(builder,"'LABEL%%%http://'");
					break;
				case EditorMode.Balance:
					builder.Editor = Factory.RunningBalanceEditor(builder);
					break;
                case EditorMode.Percentage:
                    builder.Editor = Factory.PercentageEditor(builder);
                    break;
                case EditorMode.Rank:
                    builder.Editor = new RankColumnEditor();
                    break;
                case EditorMode.ManagedColumn:
                    builder.Editor = new ManagedColumnEditor();
                    break;
				default:
					// Unknown modes throw before SetEditorMode, so the builder keeps its previous
					// mode and editor.
					throw new ArgumentOutOfRangeException($"Unsupported editor mode: {value}");
			}

			// Runs for every supported mode, after the editor has been replaced.
			builder.SetEditorMode(value);
		}
	}
}
