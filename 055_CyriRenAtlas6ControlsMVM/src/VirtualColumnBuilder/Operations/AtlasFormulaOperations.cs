/*
 * Loads a stored formula string into the virtual column builder's editors, and re-parses editor
 * contents when errors are checked. LoadAtlasFormula picks an editor shape from a raw parse. A
 * parse error gives a text editor, a single-quoted formula gives a label/link pair or plain inner
 * text, and anything else gives a value formula. Each load clears the editor, parses with the
 * chosen syntax, collects visitor tokens, then rewrites each token's span as a [[n]] marker backed
 * by a variable. The static helpers work on editors that are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class AtlasFormulaOperations : IAtlasFormulaOperations
    {
        /// <summary>
        /// Factory builds the editors, TextEditorOperations sets text, syntax and the active
        /// editor, and VariableOperations turns each token into a variable; all three are used by
        /// the load pipeline.
        /// </summary>
        public AtlasFormulaOperations(IFactory factory, IFormulaTextEditorOperations textEditorOperations, IVariableOperations variableOperations)
        {
            Factory = factory;
            TextEditorOperations = textEditorOperations;
            VariableOperations = variableOperations;
        }

        private IFactory Factory { get; }

        private IFormulaTextEditorOperations TextEditorOperations { get; set; }
        private IVariableOperations VariableOperations { get; set; }

        public void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula)
        {
            // Turns the two-character escape backslash-n into a real line break before parsing, so
            // a\nb stored as escaped text loads as two lines.
            atlasFormula = atlasFormula.Replace("\\n", Environment.NewLine);
            var parser = new FormulaParser();
            // The raw parse only chooses the branch below; its tree is not reused, and the other
            // branches parse their part again with their own syntax.
            FormulaParser.ParseResult result = parser.ParseRaw(atlasFormula);

            FormulaEditorBase editor;
            EditorMode editorMode;

            // On a raw parse error no visitor tokens are taken; the formula goes into a text
            // editor where only column references matched by the column pattern become variables
            // and the rest stays literal text.
            if (result.HasError)
            {
                var textEditor = Factory.CreateTextFormulaEditor(builder);
                editor = textEditor;
                FormulaTextEditor innerEditor = textEditor.EditorNavigation.Editor;
                LoadEditorRawAtlasFormula(innerEditor, atlasFormula);
                SetActiveEditor(innerEditor);
                editorMode = EditorMode.Text;
            }
            else if (atlasFormula.StartsWith("'") && atlasFormula.EndsWith("'") && atlasFormula.Length > 1)
            {
                string textFormula = atlasFormula.Substring(1, atlasFormula.Length - 2);

                // Splits on the first %%% because the label group is lazy, and both parts need at
                // least one character: A%%%B%%%C gives label A and URL B%%%C, while %%%B does not
                // match and falls to plain text.
                var regex = new Regex("^(?<TextFormula>(?<Label>.+?)%%%(?<URL>.+?))$");
                Match match = regex.Match(textFormula);

                if (match.Success)
                {
                    var urlEditor = new URLFormulaEditor(builder, Factory);
                    editor = urlEditor;
                    EditorSyntax syntax = EditorSyntax.InnerTextFormat;

                    string label = match.Groups["Label"].Value;
                    string url = match.Groups["URL"].Value;

                    FormulaTextEditorNavigation labelNavigation = urlEditor.LabelEditorNavigation;
                    // Label and link are each loaded as inner text into their own editor; the link
                    // editor is the last one passed to SetActiveEditor.
                    LoadEditorAtlasFormula(labelNavigation.Editor, label, syntax);
                    SetActiveEditor(labelNavigation.Editor);

                    FormulaTextEditorNavigation linkEditorNavigation = urlEditor.LinkEditorNavigation;
                    LoadEditorAtlasFormula(linkEditorNavigation.Editor, url, syntax);
                    SetActiveEditor(linkEditorNavigation.Editor);

                    editorMode = EditorMode.Link;
                }
                else
                {
                    // A quoted formula without a label/URL split loads its unquoted body as inner
                    // text.
                    string innerText = textFormula;

                    var textEditor = Factory.CreateTextFormulaEditor(builder);
                    editor = textEditor;
                    EditorSyntax syntax = EditorSyntax.InnerTextFormat;
                    FormulaTextEditorNavigation editorNavigation = textEditor.EditorNavigation;
                    LoadEditorAtlasFormula(editorNavigation.Editor, innerText, syntax);
                    SetActiveEditor(editorNavigation.Editor);

                    editorMode = EditorMode.Text;
                }
            }
            else
            {
                string valueFormula = atlasFormula;

                var textEditor = Factory.CreateTextFormulaEditor(builder);
                editor = textEditor;
                EditorSyntax syntax = EditorSyntax.ValueFormula;
                FormulaTextEditorNavigation editorNavigation = textEditor.EditorNavigation;
                LoadEditorAtlasFormula(editorNavigation.Editor, valueFormula, syntax);
                SetActiveEditor(editorNavigation.Editor);
                editorMode = EditorMode.Value;
            }

            builder.Editor = editor;
            builder.SetEditorMode(editorMode);
        }

        /// <summary>
        /// Clears the editor, parses with the requested syntax, lets the visitor flatten the tree
        /// into tokens and writes them back as markers; an unknown syntax throws after the reset,
        /// leaving the editor empty.
        /// </summary>
        public void LoadEditorAtlasFormula(FormulaTextEditor editor, string atlasFormula, EditorSyntax syntax)
        {
            ResetEditorToEmpty(editor);

            FormulaParser.ParseResult parseResult;

            var parser = new FormulaParser();

            switch (syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    parseResult = parser.ParseInnerText(atlasFormula);
                    break;
                case EditorSyntax.ValueFormula:
                    parseResult = parser.ParseValue(atlasFormula);
                    break;
                case EditorSyntax.NestedValueFormula:
                    parseResult = parser.ParseNestedValue(atlasFormula);
                    break;
                case EditorSyntax.RawFormula:
                    parseResult = parser.ParseRaw(atlasFormula);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(syntax), syntax, null);
            }

            var visitor = new Visitor.Visitor();
            visitor.Visit(parseResult.Node);
            List<VisitorToken> tokens = visitor.Tokens;

            ReplaceEditorWithTokens(editor, atlasFormula, syntax, tokens);
        }

        private void LoadEditorRawAtlasFormula(FormulaTextEditor editor, string atlasFormula)
        {
            ResetEditorToEmpty(editor);
            EditorSyntax syntax = EditorSyntax.RawFormula;
            List<VisitorToken> tokens = new List<VisitorToken>();

            // Only column references matched by FormulaConstants.COLUMN_REGEX_PATTERN become
            // tokens, in left-to-right order of their position in the text.
            var matches = Regex.Matches(atlasFormula, FormulaConstants.COLUMN_REGEX_PATTERN).OfType<Match>().ToList();

            foreach (Match match in matches)
            {
                // Range end is inclusive: a match at index 4 with length 6 gets Range(4, 9), which
                // ReplaceEditorWithTokens turns into next position 10.
                var columnNode = new ColumnValueNode(match.Value)
                {
                    Range = new Range(match.Index, match.Index + match.Length - 1)
                };

                tokens.Add(new VisitorToken(columnNode));
            }

            ReplaceEditorWithTokens(editor, atlasFormula, syntax, tokens);
        }

        private void ResetEditorToEmpty(FormulaTextEditor editor)
        {
            TextEditorOperations.SetEditorText(editor, string.Empty);
            editor.SetVariables(new List<Variables.Variable>());
        }

        /// <summary>
        /// Walks the tokens in order, copying the literal text between them and replacing each
        /// token's full range with the marker from Variable.AddVariable. For x+abc with one token
        /// over 2..4, the result is x+[[0]] with one variable. A token starting at or before the
        /// current position adds no gap text, and text after the last token is appended at the end.
        /// </summary>
        private void ReplaceEditorWithTokens(FormulaTextEditor editor, string atlasFormula, EditorSyntax syntax,
            List<VisitorToken> tokens)
        {
            int lastPosition = 0;

            var finalEditorText = new StringBuilder();
            string text = atlasFormula;

            var variables = new List<Variables.Variable>();

            foreach (VisitorToken visitorToken in tokens)
            {
                Range tokenFullRange = visitorToken.FullRange;

                if (tokenFullRange.Start > lastPosition)
                {
                    int textLength = (tokenFullRange.Start - lastPosition);
                    string prefix = text.Substring(lastPosition, textLength);
                    finalEditorText.Append(prefix);
                }

                Variables.Variable variable = VariableOperations.CreateVariable(editor, visitorToken, text, this);
                string variableMarker = Variables.Variable.AddVariable(variables, variable);

                finalEditorText.Append(variableMarker);

                // The next copy starts just past the token's inclusive end.
                lastPosition = tokenFullRange.End + 1;
            }

            if (lastPosition < text.Length)
            {
                finalEditorText.Append(text.Substring(lastPosition));
            }

            string finalText = finalEditorText.ToString();

            // Variables and syntax are set before the text that holds their markers.
            editor.SetVariables(variables);

            TextEditorOperations.SetEditorSyntax(editor, syntax);
            TextEditorOperations.SetEditorText(editor, finalText);
        }

        /// <summary>
        /// Invalidates this editor's error and then each parent's in turn, so a change in a nested
        /// editor is re-checked up to the top-level editor; the walk stops at an editor with no
        /// parent.
        /// </summary>
        public static void EvaluateEditorErrors(FormulaTextEditor editor)
        {
            editor.InvalidateError();

            if (editor.ParentEditor != null)
            {
                EvaluateEditorErrors(editor.ParentEditor);
            }
        }

        /// <summary>
        /// Re-parses the editor's current formula with the editor's own syntax and returns the
        /// parse result, whose HasError and Error carry the outcome; an unknown syntax throws.
        /// </summary>
        public static FormulaParser.ParseResult GetEditorAtlasFormulaError(FormulaTextEditor editor)
        {
            string atlasFormula = editor.GetAtlasFormula();

            EditorSyntax syntax = editor.Syntax;

            var parser = new FormulaParser();
            FormulaParser.ParseResult parseResult;

            switch (syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    parseResult = parser.ParseInnerText(atlasFormula);
                    break;
                case EditorSyntax.ValueFormula:
                    parseResult = parser.ParseValue(atlasFormula);
                    break;
                case EditorSyntax.NestedValueFormula:
                    parseResult = parser.ParseNestedValue(atlasFormula);
                    break;
                case EditorSyntax.RawFormula:
                    parseResult = parser.ParseRaw(atlasFormula);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return parseResult;
        }

        private void SetActiveEditor(FormulaTextEditor editor)
        {
            TextEditorOperations.SetActiveEditor(editor);
        }
    }
}
