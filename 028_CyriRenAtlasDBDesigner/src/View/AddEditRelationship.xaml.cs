/*
 * Code-behind for the relationship add/edit view that opens modal table and field pickers on
 * request over the default messenger. The constructor subscribes to two message tokens. Each
 * handler creates a window through WindowsManager, shows it modally, then clears that picker's
 * view model through ViewModelLocator. Cleanup drops these subscriptions again.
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
    /// Interaction logic for AddEditRelationship.xaml
    /// </summary>
    public partial class AddEditRelationshipView : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase
    {
        public AddEditRelationshipView()
        {
            InitializeComponent();

            Messenger.Default.Register<AddEditRelationshipViewModel>(this, MessageToken.CreateTableSelectorView, (AddEditRelationshipViewModel msg) =>
            {
                Window w = WindowsManager.CreateWindow("Add table", new TableSelectorView());
                w.ShowDialog();
                ViewModelLocator.ClearTableSelectorViewModel();
            });

            Messenger.Default.Register<string>(this, MessageToken.CreateFieldSelectorView, (string entityName) =>
            {
                Window w = WindowsManager.CreateWindow("Add field", new FieldSelectorView());
                // The entity name must be set before ShowDialog, because that call blocks until
                // the picker window closes.
                ViewModelLocator.FieldSelectorViewModelStatic.EntityName = entityName;
                w.ShowDialog();
                ViewModelLocator.ClearFieldSelectorViewModel();
            });
        }

        /// <summary>
        /// Passing true skips the grid reset and only unregisters this view from every messenger
        /// token it registered for.
        /// </summary>
        public void Cleanup(bool ignoreDataGrid)
        {
            if (!ignoreDataGrid)
            {
                FieldRelationshipsDataGrid.CancelEdit();
                FieldRelationshipsDataGrid.CanUserAddRows = false;
            }

            Messenger.Default.Unregister(this);
        }
    }
}
