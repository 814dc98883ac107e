using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext
{
    /// <summary>
    /// Holds a root text editor of a host and the editor shown now (the root or one of its nested
    /// editors).
    /// </summary>
    public class FormulaTextEditorNavigation : ViewModelBase
    {
        private FormulaTextEditor _activeEditor;

        public FormulaTextEditorNavigation(IFormulaTextEditorNavigationHost host, IFactory factory)
        {
            Host = host;
            Editor = factory.CreateEditor(this, null, EditorSyntax.InnerTextFormat);
            _activeEditor = Editor;
        }

        public IFormulaTextEditorNavigationHost Host { get; }

        public FormulaTextEditor Editor { get; }

        public FormulaTextEditor ActiveEditor
        {
            get { return _activeEditor; }
            set { Set(() => ActiveEditor, ref _activeEditor, value); }
        }
    }
}
