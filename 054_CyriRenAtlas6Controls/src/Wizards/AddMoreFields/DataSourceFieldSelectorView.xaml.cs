using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.AddMoreFields
{
    /// <summary>
    /// Shown for DataSourceFieldSelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.AddMoreFields.DataSourceFieldSelectorViewModel))]
    public partial class DataSourceFieldSelectorView : UserControl
    {
        public DataSourceFieldSelectorView()
        {
            InitializeComponent();
        }
    }
}
