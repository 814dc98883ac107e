using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.TableSelector
{
    /// <summary>
    /// Shown for DataSourceBuilderViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.TableSelector.DataSourceBuilderViewModel))]
    public partial class DataSourceBuilderView : UserControl
    {
        public DataSourceBuilderView()
        {
            InitializeComponent();
        }
    }
}
