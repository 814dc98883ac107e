/*
 * Code-behind paired through ViewModelDataType with ProjectSelectorViewModel. It only loads its
 * XAML and adds no logic of its own.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;

namespace CyriRen.Atlas6.Controls.DrillDown.AddDrillDown
{
    [ViewModelDataType(typeof(ProjectSelectorViewModel))]
    public partial class ProjectSelectorView : UserControl
    {
        public ProjectSelectorView()
        {
            InitializeComponent();
        }
    }
}
