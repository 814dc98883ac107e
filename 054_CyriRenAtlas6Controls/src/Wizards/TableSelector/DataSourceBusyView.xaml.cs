using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.TableSelector
{
    /// <summary>
    /// Shown for DataSourceBusyMode through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.TableSelector.DataSourceBusyMode))]
    public partial class DataSourceBusyView : UserControl
    {
        public DataSourceBusyView()
        {
            InitializeComponent();
        }
    }
}
