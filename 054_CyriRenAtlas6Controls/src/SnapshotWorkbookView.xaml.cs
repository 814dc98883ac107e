/*
 * Code-behind for the view that the attribute maps to SnapshotWorkbookViewModel; the constructor
 * only loads its XAML.
 */
using CyriRen.Atlas6.Controls.MVM;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Interaction logic for SnapshotWorkbookView.xaml
    /// </summary>
    [ViewModelDataType(typeof(SnapshotWorkbookViewModel))]
    public partial class SnapshotWorkbookView 
        : UserControl
    {
        public SnapshotWorkbookView()
        {
            InitializeComponent();
        }
    }
}
