using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Common
{
    /// <summary>
    /// Shown for ValueSelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Common.ValueSelectorViewModel))]
    public partial class ValueSelectorView : UserControl
    {
        public ValueSelectorView()
        {
            InitializeComponent();
        }
    }
}
