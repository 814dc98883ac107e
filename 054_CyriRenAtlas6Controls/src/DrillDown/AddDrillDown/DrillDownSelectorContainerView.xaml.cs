/*
 * Code-behind paired through ViewModelDataType with DrillDownSelectorContainerViewModel. The
 * constructor only loads the XAML, and no other logic is added.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;

namespace CyriRen.Atlas6.Controls.DrillDown.AddDrillDown
{
    [ViewModelDataType(typeof(DrillDownSelectorContainerViewModel))]
    public partial class DrillDownSelectorContainerView : UserControl
    {
        public DrillDownSelectorContainerView()
        {
            InitializeComponent();
        }
    }
}
