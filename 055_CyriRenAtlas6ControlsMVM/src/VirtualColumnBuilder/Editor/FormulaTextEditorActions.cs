/*
 * Exposes the actions of a single formula text editor as bindable commands and methods, passing
 * each request to the shared builder service together with that editor. The commands hold no state
 * of their own: every getter builds a new RelayCommand, and the can-execute checks read the
 * editor's current syntax, parent or field list whenever they are evaluated. Copy, paste and
 * activation are plain methods for code-behind that forward to the same service.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    public class FormulaTextEditorActions
    {
        public FormulaTextEditorActions(FormulaTextEditor editor, IVirtualColumnBuilderActions service)
        {
            this.Editor = editor;
            this.Service = service;
        }

        private IVirtualColumnBuilderActions Service
        {
            get;
        }

        private FormulaTextEditor Editor
        {
            get;
            set;
        }

        public RelayCommand BackCommand
        {
            get
            {
                // Enabled only while the editor has a parent, so the top-level editor cannot
                // navigate further up.
                return new RelayCommand(() =>
                {
                    Service.NavigateToParentEditor(Editor);
                },
                () =>
                {
                    return Editor.ParentEditor != null;

                });
            }
        }

        
        public RelayCommand InsertNestedExpressionCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Service.InsertNestedExpression(Editor);
                },
                () =>
                {
                    // Nested expressions are allowed only while the editor uses the
                    // InnerTextFormat syntax.
                    return Editor.Syntax == EditorSyntax.InnerTextFormat;
                });
            }
        }

        public RelayCommand<string> InsertTextCommand
        {
            get
            {
                return new RelayCommand<string>((text) =>
                {
                    Service.InsertTextIntoSelection(Editor, text);
                });
            }
        }

        public RelayCommand InsertSurroundingParenthesisCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Service.InsertSurroundingParenthesis(this.Editor);
                });
            }
        }

        public RelayCommand InsertFunctionCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Service.InsertFunctionCommand(Editor);
                });
            }
        }

        public RelayCommand CheckSyntaxCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Service.CheckEditorSyntax(Editor);

                });
            }
        }


        public RelayCommand InsertFieldCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Inserts the first available field; the can-execute check below keeps
                    // FirstOrDefault from yielding null when the command runs through its binding.
                    Service.InsertFieldInSelection(Editor.AvailableFields.FirstOrDefault());

                },
                () =>
                {
                    return Editor.AvailableFields.Any();

                });
            }
        }

        public RelayCommand InsertSingleQuotesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Service.SurroundEditorTextWithQuotes(Editor);
                },
                () =>
                {
                    // Wrapping text in single quotes is offered only while the editor uses the
                    // RawFormula syntax, the opposite case to the nested-expression check.
                    return Editor.Syntax == EditorSyntax.RawFormula;

                });
            }
        }

        

        /// <summary>
        /// Tells the service that this editor has become the active one.
        /// </summary>
        public void OnEditorActivated()
        {
            Service.ActivateEditor(Editor);
        }

        /// <summary>
        /// Copy returns a CopyData value, and Paste accepts one to insert into the same editor or
        /// another editor.
        /// </summary>
        public CopyData Copy()
        {
            return Service.Copy(Editor);
        }

        public void Paste(CopyData data)
        {
            Service.Paste(Editor, data);
        }

        public void PasteText(string text)
        {
            Service.PasteText(Editor, text);
        }
    }
}
