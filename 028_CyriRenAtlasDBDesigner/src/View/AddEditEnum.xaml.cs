/*
 * Code-behind for the enum add/edit view: it loads the XAML-defined layout and offers a teardown
 * step for the enum value grid.
 */
using GalaSoft.MvvmLight.Messaging;
using static CyriRen.Atlas.DBDesigner.MVM.Constants;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for AddEditEnum.xaml
    /// </summary>
    public partial class AddEditEnum : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase
    {
        public AddEditEnum()
        {
            InitializeComponent();
        }

        public void Cleanup()
        {
            // Cancels any pending row edit first, then hides the blank new-item row so the grid
            // stops offering new rows.
            EnumValueDataGrid.CancelEdit();
            EnumValueDataGrid.CanUserAddRows = false;
        }
    }
}
