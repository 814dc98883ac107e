using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.TableSelector
{
    /// <summary>
    /// Shown for AllTablesView through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.TableSelector.AllTablesView))]
    public partial class AllTablesListView : UserControl
    {
        public AllTablesListView()
        {
            InitializeComponent();
        }
    }
}
