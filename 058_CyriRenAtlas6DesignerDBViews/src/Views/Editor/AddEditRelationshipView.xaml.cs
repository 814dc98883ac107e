using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.UserInterface;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.Designer.DB.Views.Classes;
using CyriRen.Atlas6.ManagementStudio.Shared;
using Constants = CyriRen.Atlas6.Designer.DB.MVM.Constants;

namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Adds or edits a relationship (AddEditRelationshipViewModel). It opens the table and field
    /// selectors the view model asks for, and its popup window closes with the result the view
    /// model sends.
    /// </summary>
    public partial class AddEditRelationshipView
    {
        public AddEditRelationshipView()
        {
            InitializeComponent();

            Messenger.Default.Register<bool>(this, Constants.MessageToken.CloseEditRelationshipWindow, WindowsManager.CloseWindow);

            Messenger.Default.Register<AtlasNotificationMessageAction<object, EntityDefinitionViewModel>>(this, Constants.MessageToken.ShowTableSelector, msg =>
            {
                var wnd = new TableSelectorWnd();
                var vm = new TableSelectorViewModel();
                wnd.DataContext = vm;
                WindowsManager.AddModalWindow(wnd);
                wnd.Owner = Window.GetWindow(this);
                WindowHelper.RemoveMinimizeAndMaximize(wnd);
                if (wnd.ShowDialog() == true)
                {
                    msg.Execute(vm.ActiveEntity);
                }
                vm.Cleanup();
            });

            // The message content is the name of the entity whose fields are offered.
            Messenger.Default.Register<AtlasNotificationMessageAction<string, FieldViewModel>>(this, Constants.MessageToken.ShowFieldSelector, msg =>
            {
                var wnd = new FieldSelectorWnd();
                var vm = new FieldSelectorViewModel(false);
                vm.EntityName = msg.Content;
                wnd.DataContext = vm;
                WindowsManager.AddModalWindow(wnd);
                wnd.Owner = Window.GetWindow(this);
                WindowHelper.RemoveMinimizeAndMaximize(wnd);
                if (wnd.ShowDialog() == true)
                {
                    msg.Execute(vm.ActiveField == null ? null : vm.ActiveField.FieldVm);
                }
                vm.Cleanup();
            });
        }

        /// <summary>
        /// Callers pass true when the grid's edit state must be reverted. The messenger
        /// registrations are always removed, otherwise this view would keep answering dialog
        /// requests.
        /// </summary>
        public void Cleanup(bool revertTemporalStatus)
        {
            if (revertTemporalStatus)
            {
                FieldRelationshipsDataGrid.CancelEdit();
                FieldRelationshipsDataGrid.CanUserAddRows = false;
            }

            Messenger.Default.Unregister(this);
        }
    }
}
