/*
 * Code-behind for a WPF user control whose content lives in its XAML; the attribute names
 * RelationsViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.AddMoreFields
{
    /// <summary>
    /// Interaction logic for RelationsView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.AddMoreFields.RelationsViewModel))]
    public partial class RelationsView : UserControl
    {
        public RelationsView()
        {
            InitializeComponent();
        }
    }
}
