/*
 * Serializable data for a tree of formula editors. An EditorControllerData holds text and its
 * variables. Each VariableData is either a column reference (ColumnVariableData) or a nested
 * editor (EditorVariableData), which holds another EditorControllerData, so nesting recurses. Both
 * variable kinds share the optional Formatting.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels
{
    /// <summary>
    /// Saved state of one formula text editor: its text with "[[n]]" markers and the variables
    /// the markers stand for.
    /// </summary>
    [Serializable]
    public class EditorControllerData
    {
        public string Text { get; set; }

        public EditorSyntax Syntax { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance never has a null Variables.
        /// </summary>
        public List<VariableData> Variables { get; set; } = new List<VariableData>();
    }

    [Serializable]
    public abstract class VariableData
    {
        public CustomFormatData Formatting { get; set; }
    }

    [Serializable]
    public class ColumnVariableData : VariableData
    {
        public ColumnVariableType VariableType { get; set; }

        public int ColumnIndex { get; set; }

        public TextOperator Operator { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same Formatting object until that is
        /// cloned separately.
        /// </summary>
        public ColumnVariableData Clone()
        {
            return (ColumnVariableData)MemberwiseClone();
        }
    }

    [Serializable]
    public class EditorVariableData : VariableData
    {
        public EditorControllerData Editor { get; set; }
    }

    [Serializable]
    public class CustomFormatData
    {
        public string Format { get; set; }

        public CustomFormatData Clone()
        {
            return (CustomFormatData)MemberwiseClone();
        }
    }
}
