using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.MergeFields
{
    /// <summary>
    /// Shown for MergeFieldsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.MergeFields.MergeFieldsViewModel))]
    public partial class MergeFieldsView : UserControl
    {
        public MergeFieldsView()
        {
            InitializeComponent();
        }
    }
}
