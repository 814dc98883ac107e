using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    /// <summary>
    /// One formula text box: its text holds "[[n]]" markers for Variables[n], which stand for
    /// columns ([C1], %[C1], @[C1]) and nested expressions (%(...)), each with an optional {format}.
    /// </summary>
    public class FormulaTextEditor : ViewModelBase
    {
        private string _text = string.Empty;
        private EditorSyntax _syntax;
        private bool _isFocused;

        public FormulaTextEditor(string id, FormulaTextEditorNavigation navigation, IVirtualColumnBuilderActions service)
        {
            Id = id;
            Navigation = navigation;
            Service = service;
            Actions = new FormulaTextEditorActions(this, service);
        }

        public string Id { get; }

        public FormulaTextEditorNavigation Navigation { get; }

        public IVirtualColumnBuilderActions Service { get; }

        public FormulaTextEditorActions Actions { get; }

        public FormulaTextEditor ParentEditor { get; set; }

        public IFormulaTextEditorView View { get; set; }

        public EditorSyntax Syntax
        {
            get { return _syntax; }
            set { Set(() => Syntax, ref _syntax, value); }
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set { Set(() => IsFocused, ref _isFocused, value); }
        }

        /// <summary>
        /// Edits from the view go through the service, which calls SetText back.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { Service.ChangeEditorText(this, value); }
        }

        public void SetText(string text, bool raisePropertyChanged)
        {
            _text = text;
            if (raisePropertyChanged)
            {
                RaisePropertyChanged(() => Text);
            }
        }

        public IList<Variable> Variables { get; private set; } = new List<Variable>();

        public void SetVariables(List<Variable> variables)
        {
            Variables = variables;
            RaisePropertyChanged(() => Variables);
        }

        public IList<OutputFieldNodeView> AvailableFields => Service.GetAvailableFields(this);

        public IList<OutputFieldNode> Fields => AvailableFields.Select(f => f.Field).ToList();

        /// <summary>
        /// This editor's own syntax error first, else the first error of one of its variables;
        /// null when there is none.
        /// </summary>
        public string Error
        {
            get
            {
                FormulaParser.ParseResult parseResult = AtlasFormulaOperations.GetEditorAtlasFormulaError(this);
                if (parseResult.HasError)
                {
                    return parseResult.Error;
                }
                return Variables.Select(v => v.Error).FirstOrDefault(e => !string.IsNullOrWhiteSpace(e));
            }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(Error);

        public void InvalidateError()
        {
            RaisePropertyChanged(() => Error);
            RaisePropertyChanged(() => HasError);
        }

        public string AtlasFormula => GetAtlasFormula();

        public void InvalidateAtlasFormula()
        {
            RaisePropertyChanged(() => AtlasFormula);
        }

        public string GetAtlasFormula()
        {
            return GetAtlasFormula(variable => variable.ColumnIndex);
        }

        /// <summary>
        /// The text with every marker written back as formula text, e.g. "[[0]] x" with a value
        /// variable of column 3 formatted "#" gives "%[C3]{#} x".
        /// </summary>
        public string GetAtlasFormula(Func<ColumnVariable, int> getColumnIndex)
        {
            return ReplaceVariables(variable => $"[C{getColumnIndex(variable)}]", nested => nested.GetAtlasFormula(getColumnIndex));
        }

        /// <summary>
        /// Like the formula, with the field's name or label in place of the column number.
        /// </summary>
        public string GetDisplayFormula(bool showSystemNames)
        {
            return ReplaceVariables(variable => $"[{(variable.Field == null ? "?" : showSystemNames ? variable.Field.Name : variable.Field.Label)}]",
                                    nested => nested.GetDisplayFormula(showSystemNames));
        }

        private string ReplaceVariables(Func<ColumnVariable, string> columnText, Func<FormulaTextEditor, string> nestedText)
        {
            return EditorFormula.Replace(Text, token =>
            {
                Variable variable = Variables[token.VariableIndex];
                var columnVariable = variable as ColumnVariable;
                string text = columnVariable == null
                    ? $"%({nestedText(((EditorVariable)variable).NestedEditor)})"
                    : (columnVariable.VariableType == ColumnVariableType.Column ? "" : columnVariable.Operator == TextOperator.Label ? "@" : "%") + columnText(columnVariable);
                return variable.Formatting.HasFormatting ? $"{text}{{{variable.Formatting.Format}}}" : text;
            });
        }

        /// <summary>
        /// This editor followed by the editors nested in it, depth first.
        /// </summary>
        public IEnumerable<FormulaTextEditor> GetAllEditors()
        {
            yield return this;
            foreach (var editor in Variables.OfType<EditorVariable>().SelectMany(v => v.NestedEditor.GetAllEditors()))
            {
                yield return editor;
            }
        }

        public EditorControllerData GetData()
        {
            return new EditorControllerData
            {
                Text = Text,
                Syntax = Syntax,
                Variables = Variables.Select(v => v.GetData()).ToList()
            };
        }
    }
}
