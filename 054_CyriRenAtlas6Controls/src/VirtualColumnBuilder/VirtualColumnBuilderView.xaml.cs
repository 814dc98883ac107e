using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.VirtualColumnBuilder
{
    /// <summary>
    /// Shown for VirtualColumnBuilderController through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.VirtualColumnBuilder.FormulaBuilder.VirtualColumnBuilderController))]
    public partial class VirtualColumnBuilderView : UserControl
    {
        public VirtualColumnBuilderView()
        {
            InitializeComponent();
        }
    }
}
