/*
 * Code-behind for project explorer views that turns MVVM Light messages into modal dialogs. Each
 * handler registered in the ProjectExplorer constructor picks a dialog by message token and
 * payload type. It creates the window through WindowsManager and prepares the matching static view
 * model on ViewModelLocator. It then blocks on ShowDialog and finally clears that view model, so
 * each dialog starts from fresh locator state. The add/edit helpers also attach a Closing handler
 * that commits or cancels edits on an existing item according to the view model's Save flag.
 */
namespace CyriRen.Atlas.DBDesigner.View {
    using MVM;
    using static MVM.Constants;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for ProjectExplorer.xaml
    /// </summary>
    public partial class ProjectExplorer : UserControl {
        public ProjectExplorer() {
            this.InitializeComponent();

            #region Messaging

            #region Enum

            // The same token is registered twice with different payload types; the messenger
            // routes by type, so a string message opens the dialog in add mode and an
            // EnumViewModel payload opens it in edit mode for that item.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditEnumView), (msg) => {
                CreateAddEditEnumView("Add new Enum", null);
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer.EnumViewModel>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditEnumView), (enumViewModel) => {
                CreateAddEditEnumView("Edit Enum", enumViewModel);
            });

            #endregion

            #region Entity

            // Add mode takes the container the new relationship belongs to, while edit mode takes
            // the relationship itself, so exactly one of the two helper arguments is non-null.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer.RelationsContainerViewModel>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditRelationshipView), (relationsContainerViewModel) => {
                CreateAddEditRelationshipView("Add new relationship", relationsContainerViewModel, null);
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer.EntityRelationshipViewModel>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditRelationshipView), (entityRelationshipViewModel) => {
                CreateAddEditRelationshipView("Edit relationship", null, entityRelationshipViewModel);
            });

            #endregion
            
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<System.Type>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateEnumSelectorView), (viewmodelType) =>
            {
                // The source type is pushed into the locator's selector view model after the
                // window is created but before ShowDialog, which blocks until the dialog closes;
                // only then is the view model cleared.
                var window = WindowsManager.CreateWindow("Add enum", new EnumSelectorView());
                MVM.ViewModel.ViewModelLocator.EnumSelectorViewModelStatic.SourceViewModelType = viewmodelType;
                window.ShowDialog();

                MVM.ViewModel.ViewModelLocator.ClearEnumSelectorViewModel();
            });
            
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<System.Type>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateInheritedTypeSelectorView), (viewmodelType) =>
            {
                // Follows the same open, block, clear cycle as the enum selector, but sets nothing
                // on a view model before showing the window.
                var window = WindowsManager.CreateWindow("Add inherited type", new InheritedTypeSelectorView());
                window.ShowDialog();

                MVM.ViewModel.ViewModelLocator.ClearInheritedTypeSelectorViewModel();
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CloseModalWindow, (msg) =>
            {
                // The string payload is ignored; closing is delegated entirely to WindowsManager.
                WindowsManager.CloseWindow();
            });

            #region Inherited

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditInheritedTypeView), (msg) => {
                CreateAddEditInheritedTypeView("Add new Inherited type", null);
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer.InheritedTypeViewModel>(this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateAddEditInheritedTypeView), (inheritedTypeViewModel) => {
                CreateAddEditInheritedTypeView("Edit Inherited type", inheritedTypeViewModel);
            });

            #endregion

            #region DefaultReport

            // registering a message handler here
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer.DefaultReportFieldsContainerViewModel>(
                this, (CyriRen.Atlas.DBDesigner.MVM.Constants.MessageToken.CreateMultiFieldSelectorView),
                (defaultReportFieldsContainer) =>
                {
                    // The chosen report fields container is handed to the selector view model
                    // before the dialog opens and is cleared once ShowDialog returns.
                    var window = WindowsManager.CreateWindow("Add/Remove fields", new MultiFieldSelectorView());
                    MVM.ViewModel.ViewModelLocator.MultiFieldSelectorViewModelStatic.DefaultReportFieldsContainerViewModel =
                        defaultReportFieldsContainer;
                    window.ShowDialog();

                    MVM.ViewModel.ViewModelLocator.ClearMultiFieldSelectorViewModel();
                });
            #endregion

            #endregion
        }

        /// <summary>
        /// A null enumViewModel means add mode; a non-null one puts the locator's AddEditEnum view
        /// model into edit mode on that instance.
        /// </summary>
        private static void CreateAddEditEnumView(string title, MVM.ViewModel.ProjectExplorer.EnumViewModel enumViewModel)
        {
            var modalWindow = WindowsManager.CreateWindow(title, new AddEditEnum());
            if (enumViewModel != null)
            {
                MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.EnumViewModel = enumViewModel;
                MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.BeginEdit();
                MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.EditExistingEnum = true;
            }

            // The Closing handler runs while ShowDialog is still blocking, so Save still reflects
            // the user's choice and the view model has not been cleared yet.
            modalWindow.Closing += (sender, e) =>
            {
                // Only edit mode has an edit in progress, so EndEdit or CancelEdit is called only
                // when an existing enum was passed in.
                if (enumViewModel != null)
                {
                    if (MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.Save)
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.EndEdit();
                    }
                    else
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.CancelEdit();
                    }
                }

                // True only for add mode without Save; for example, add with Save false gives true
                // and skips Cleanup, while edit with Save false gives false and Cleanup still
                // runs.
                var userCancelled = (enumViewModel == null) && (!MVM.ViewModel.ViewModelLocator.AddEditEnumViewModelStatic.Save);
                if (!userCancelled)
                {
                    ((AddEditEnum)modalWindow.Content).Cleanup();
                }

                // Resets the locator's view model on every close, whatever the outcome, so the
                // next dialog does not inherit this one's state.
                MVM.ViewModel.ViewModelLocator.ClearAddNewEnumViewModel();
            };
            modalWindow.ShowDialog();
        }

        /// <summary>
        /// Mirrors the enum dialog flow, but for relationships; the container argument is used only
        /// when adding and the relationship argument only when editing.
        /// </summary>
        private static void CreateAddEditRelationshipView(string title, MVM.ViewModel.ProjectExplorer.RelationsContainerViewModel relationsContainerViewModel, MVM.ViewModel.ProjectExplorer.EntityRelationshipViewModel entityRelationshipViewModel)
        {
            var modalWindow = WindowsManager.CreateWindow(title, new AddEditRelationshipView());
            if (relationsContainerViewModel != null)
            {
                MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.RelationsContainerViewModel = relationsContainerViewModel;
            }

            if (entityRelationshipViewModel != null)
            {
                // In this method the edit flag is set before BeginEdit, whereas the enum and
                // inherited type helpers call BeginEdit first.
                MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.EntityRelationshipViewModel = entityRelationshipViewModel;
                MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.EditExistingRelationship = true;
                MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.BeginEdit();
            }

            modalWindow.Closing += (sender, e) =>
            {
                if (entityRelationshipViewModel != null)
                {
                    if (MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.Save)
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.EndEdit();
                    }
                    else
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.CancelEdit();
                    }
                }

                // Unlike the enum dialog, Cleanup is called on every close, and the cancel
                // decision is passed to the view instead of being used to skip the call.
                var userCancelled = (entityRelationshipViewModel == null) && (!MVM.ViewModel.ViewModelLocator.AddEditRelationshipViewModelStatic.Save);
                ((AddEditRelationshipView)modalWindow.Content).Cleanup(userCancelled);

                MVM.ViewModel.ViewModelLocator.ClearAddEditRelationshipViewModel();
            };
            modalWindow.ShowDialog();
        }

        /// <summary>
        /// Same add/edit pattern as the enum dialog, except that no Cleanup is called on the view
        /// when the window closes.
        /// </summary>
        private static void CreateAddEditInheritedTypeView(string title, MVM.ViewModel.ProjectExplorer.InheritedTypeViewModel inheritedTypeViewModel)
        {
            var modalWindow = WindowsManager.CreateWindow(title, new AddEditInheritedTypeView());
            if (inheritedTypeViewModel != null)
            {
                MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.InheritedTypeViewModel = inheritedTypeViewModel;
                MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.BeginEdit();
                MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.EditExistingInheritedType = true;
            }

            modalWindow.Closing += (sender, e) =>
            {
                if (inheritedTypeViewModel != null)
                {
                    if (MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.Save)
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.EndEdit();
                    }
                    else
                    {
                        MVM.ViewModel.ViewModelLocator.AddEditInheritedTypeViewModelStatic.CancelEdit();
                    }
                }

                MVM.ViewModel.ViewModelLocator.ClearAddEditInheritedTypeViewModel();
            };
            modalWindow.ShowDialog();
        }
    }
}
