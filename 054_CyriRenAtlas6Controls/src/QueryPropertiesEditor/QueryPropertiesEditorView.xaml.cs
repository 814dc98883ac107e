/*
 * Code-behind for a user control that only loads its XAML; it is marked with ViewModelDataType for
 * QueryPropertiesEditorViewModel.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using CyriRen.Atlas6.Controls.MVM.QueryPropertiesEditor;

namespace CyriRen.Atlas6.Controls.QueryPropertiesEditor
{
    [ViewModelDataType(typeof(QueryPropertiesEditorViewModel))]
    public partial class QueryPropertiesEditorView : UserControl
    {
        public QueryPropertiesEditorView()
        {
            InitializeComponent();
        }
    }
}
