using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.FieldSelector
{
    /// <summary>
    /// Shown for LinkBuilderViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.FieldSelector.LinkBuilderViewModel))]
    public partial class LinkBuilderView : UserControl
    {
        public LinkBuilderView()
        {
            InitializeComponent();
        }
    }
}
