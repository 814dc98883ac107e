/*
 * Hosts the database-configuration editor and opens modal dialogs when view models ask for them
 * through the MVVM Light messenger. The constructor registers handlers by message token and type.
 * Each selector handler builds a dialog and its view model, shows it owned by this window, and
 * returns the result through the message callback only when the dialog result is true. The
 * add/edit handlers for enums, inherited types and relationships call BeginEdit before showing
 * when an existing item is given, then commit or roll back in the Closing handler depending on
 * vm.Save. Cleanup must be called to drop the messenger registrations made here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.Common.UserInterface;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.Designer.DB.Views.Classes;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using Label = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model.Label;
using Constants = CyriRen.Atlas6.Designer.DB.MVM.Constants;
using ViewModelBase = CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ViewModelBase;

namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Interaction logic for DbConfigEditorWnd.xaml
    /// </summary>
    public partial class DbConfigEditorWnd 
    {
        /// <summary>
        /// Shared project settings. They supply the labels location to the label selector and hold
        /// the enum and inherited-type number sequences that this window increments.
        /// </summary>
        private readonly ProjectProperties _projectProperties;

        public DbConfigEditorWnd(ProjectProperties projectProperties)
        {
            InitializeComponent();
            _projectProperties = projectProperties;

            Messenger.Default.Register<AtlasNotificationMessageAction<object, Label>>(this, Constants.MessageToken.SelectLabel, ShowLabelSelectorWindow);
            Messenger.Default.Register<AtlasNotificationMessageAction<IEnumerable<Label>, Label>>(this, Constants.MessageToken.DBCONFIG_REQ_NEW_LABEL, ShowCreateNewLabelWindow);
            // NewEnum is registered twice with different message types, and the messenger routes
            // by type. A plain string opens an empty add dialog, and an EnumViewModel opens the
            // same dialog in edit mode. OpenInheritedTypeEditor follows the same pattern below.
            Messenger.Default.Register<string>(this, Constants.MessageToken.NewEnum, s =>
            {
                CreateAddEditEnumView("Add new Enum", null);
            });

            Messenger.Default.Register<EnumViewModel>(this, Constants.MessageToken.NewEnum, enumViewModel =>
            {
                CreateAddEditEnumView("Edit Enum", enumViewModel);
            });

            // The counter is pre-incremented before it is passed, so the callback gets the new
            // value and ProjectProperties keeps it. For example, with EnumNumberSequence at 4 the
            // callback receives 5 and the property stays at 5.
            Messenger.Default.Register<NotificationMessageAction<int>>(this, Constants.MessageToken.GenerateEnumIdentityRequested, callback => callback.Execute(++_projectProperties.EnumNumberSequence));
            Messenger.Default.Register<NotificationMessageAction<int>>(this, Constants.MessageToken.GenerateInheritedTypeIdentityRequested, (callback) => callback.Execute(++_projectProperties.InheritedTypeNumberSequence));
            Messenger.Default.Register<AtlasNotificationMessageAction<ViewModelBase, EnumViewModel>>(this, Constants.MessageToken.SelectEnumType, ShowEnumSelectorWindow);
            Messenger.Default.Register<AtlasNotificationMessageAction<ViewModelBase, InheritedTypeViewModel>>(this, Constants.MessageToken.SelectInheritedType, ShowInheritedTypeSelectorWindow);


            Messenger.Default.Register<string>(this, Constants.MessageToken.OpenInheritedTypeEditor, s => CreateAddEditInheritedTypeView("Add new Inherited type", null));
            Messenger.Default.Register<InheritedTypeViewModel>(this, Constants.MessageToken.OpenInheritedTypeEditor, inheritedTypeViewModel => CreateAddEditInheritedTypeView("Edit Inherited type", inheritedTypeViewModel));
            // Add mode passes only the container and edit mode passes only the existing
            // relationship. Which argument is null decides the mode in
            // ShowAddEditRelationshipWindow.
            Messenger.Default.Register<RelationsContainerViewModel>(this, Constants.MessageToken.EntityDef_Add_Relationship_Requested, relationsContainerViewModel => ShowAddEditRelationshipWindow("Add new relationship", relationsContainerViewModel, null));
            Messenger.Default.Register<EntityRelationshipViewModel>(this, Constants.MessageToken.EditEntityRelationship, entityRelationshipViewModel => ShowAddEditRelationshipWindow("Edit relationship", null, entityRelationshipViewModel));
            Messenger.Default.Register<AtlasNotificationMessageAction<IList<FieldViewModel>, IList<FieldViewModel>>>(this, Constants.MessageToken.AddRemoveDefaultReportFields, ShowMultiFieldSelectorWindow);
        }

        /// <summary>
        /// Opens the label picker over the project's labels location. The chosen ActiveLabel goes
        /// to the callback only on a true dialog result, and the view model is cleaned up whether
        /// the dialog was accepted or cancelled.
        /// </summary>
        private void ShowLabelSelectorWindow(AtlasNotificationMessageAction<object, Label> msg)
        {
            var wnd = new LabelSelectorWnd();
            var vm = new LabelSelectorViewModel(_projectProperties.LabelsLocation);
            wnd.DataContext = vm;
            
            // The dialog is registered with WindowsManager and owned by this window before
            // ShowDialog, which blocks until the dialog closes.
            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            if (wnd.ShowDialog() == true)
            {
                msg.Execute(vm.ActiveLabel);
            }
            vm.Cleanup();
        }

        /// <summary>
        /// Same flow as the label selector, returning ActiveEnum.
        /// </summary>
        private void ShowEnumSelectorWindow(AtlasNotificationMessageAction<ViewModelBase, EnumViewModel> msg)
        {
            var wnd = new EnumSelectorWnd();
            var vm = new EnumSelectorViewModel();
            wnd.DataContext = vm;

            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            if (wnd.ShowDialog() == true)
            {
                msg.Execute(vm.ActiveEnum);
            }
            vm.Cleanup();
        }

        /// <summary>
        /// Same flow as the label selector, returning ActiveInheritedType.
        /// </summary>
        private void ShowInheritedTypeSelectorWindow(AtlasNotificationMessageAction<ViewModelBase, InheritedTypeViewModel> msg)
        {
            var wnd = new InheritedTypeSelectorWnd();
            var vm = new InheritedTypeSelectorViewModel();
            wnd.DataContext = vm;

            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            if (wnd.ShowDialog() == true)
            {
                msg.Execute(vm.ActiveInheritedType);
            }
            vm.Cleanup();
        }

        /// <summary>
        /// The message Content, the existing labels, is handed to the new-label view model. The
        /// created NewLabel is returned through the callback on a true result.
        /// </summary>
        private void ShowCreateNewLabelWindow(AtlasNotificationMessageAction<IEnumerable<Label>, Label> callback)
        {
            var wnd = new CreateNewLabelWnd();
            var vm = new CreateNewLabelViewModel(callback.Content);
            wnd.DataContext = vm;

            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            if (wnd.ShowDialog() == true)
            {
                callback.Execute(vm.NewLabel);
            }
            vm.Cleanup();
        }


        /// <summary>
        /// Removes every registration this window made in the constructor, plus any made with
        /// vwFieldsList as recipient. Until this is called those handlers stay subscribed.
        /// </summary>
        internal void Cleanup()
        {
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister(vwFieldsList);
        }

        /// <summary>
        /// Hosts AddEditEnumView in a window created by WindowsManager with this as parent. In edit
        /// mode the existing EnumViewModel is attached and BeginEdit is called before the dialog
        /// appears, so the Closing handler can end or cancel that edit.
        /// </summary>
        private void CreateAddEditEnumView(string title, EnumViewModel enumViewModel)
        {
            var enumView = new AddEditEnumView();
            var wnd = WindowsManager.CreateWindow(this, title, enumView);
            var vm = new AddEditEnumViewModel();
            wnd.DataContext = vm;
            if (enumViewModel!=null)
            {
                vm.EnumViewModel = enumViewModel;
                vm.BeginEdit();
                vm.EditExistingEnum = true;
            }

            wnd.Closing += delegate
            {
                // Only edit mode has an open edit. It is committed when Save is set and cancelled
                // otherwise.
                if (enumViewModel!=null)
                {
                    if (vm.Save)
                    {
                        vm.EndEdit();
                    }
                    else
                    {
                        vm.CancelEdit();
                    }
                }

                // The view is cleaned up for every edit and for a saved add. Only an add closed
                // without saving skips enumView.Cleanup. vm.Cleanup runs in all cases.
                if (enumViewModel != null || vm.Save)
                {
                    enumView.Cleanup();
                }
                vm.Cleanup();
            };
            wnd.ShowDialog();
        }

        /// <summary>
        /// Mirrors the enum dialog, but EditExistingInheritedType is set before BeginEdit, and the
        /// Closing handler never cleans up the view itself.
        /// </summary>
        private void CreateAddEditInheritedTypeView(string title, InheritedTypeViewModel inheritedTypeViewModel)
        {
            var addEditInheritedTypeView = new AddEditInheritedTypeView();
            var window = WindowsManager.CreateWindow(this, title, addEditInheritedTypeView);
            var vm = new AddEditInheritedTypeViewModel();
            window.DataContext = vm;
            if (inheritedTypeViewModel!=null)
            {
                vm.InheritedTypeViewModel = inheritedTypeViewModel;
                vm.EditExistingInheritedType = true;
                vm.BeginEdit();
            }

            window.Closing += (sender, e) =>
            {
                if (inheritedTypeViewModel != null)
                {
                    if (vm.Save)
                    {
                        vm.EndEdit();
                    }
                    else
                    {
                        vm.CancelEdit();
                    }
                }

                vm.Cleanup();
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Add mode passes the relationship container and a null relationship. Edit mode passes a
        /// null container and the existing relationship, which gets BeginEdit before the dialog is
        /// shown.
        /// </summary>
        private void ShowAddEditRelationshipWindow(string title, RelationsContainerViewModel relationsContainerViewModel, EntityRelationshipViewModel entityRelationshipViewModel)
        {
            var view = new AddEditRelationshipView();
            var window = WindowsManager.CreateWindow(this, title, view);
            var vm = new AddEditRelationshipViewModel();
            window.DataContext = vm;
            if (relationsContainerViewModel!=null)
            {
                vm.RelationsContainerViewModel = relationsContainerViewModel;
            }

            if (entityRelationshipViewModel!=null)
            {
                vm.EntityRelationshipViewModel = entityRelationshipViewModel;
                vm.EditExistingRelationship = true;
                vm.BeginEdit();
            }

            window.Closing += (sender, e) =>
            {
                if (entityRelationshipViewModel != null)
                {
                    if (vm.Save)
                    {
                        vm.EndEdit();
                    }
                    else
                    {
                        vm.CancelEdit();
                    }
                }

                // True only for an add closed without Save. A new relationship with Save false
                // gives true. Editing an existing one gives false whatever Save is, and a saved
                // add gives false.
                var revertTemporalStatus = entityRelationshipViewModel == null && (!vm.Save);
                view.Cleanup(revertTemporalStatus);
                vm.Cleanup();
            };

            window.ShowDialog();
        }

        /// <summary>
        /// The selector is given the entity name from msg.Tag, which is null if Tag is not a
        /// string, and is preselected with msg.Content. On a true result its SelectedFields list
        /// goes to the callback.
        /// </summary>
        private void ShowMultiFieldSelectorWindow(AtlasNotificationMessageAction<IList<FieldViewModel>, IList<FieldViewModel>> msg)
        {
            var wnd = new MultiFieldSelectorWnd();
            var vm = new FieldSelectorViewModel(true);
            vm.EntityName = msg.Tag as string;
            vm.SetSelectedFields(msg.Content);
            wnd.DataContext = vm;

            WindowsManager.AddModalWindow(wnd);
            // The owner is resolved with Window.GetWindow(this), the window that contains this
            // element.
            wnd.Owner = Window.GetWindow(this);
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            if (wnd.ShowDialog() == true)
            {
                msg.Execute(vm.SelectedFields);
            }
            vm.Cleanup();
        }

        /// <summary>
        /// Turns tab changes into ProjectTabEnum values and forwards them to the DataContext. If
        /// the DataContext does not implement IWindowSupport, nothing happens.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var windowSupport = this.DataContext as IWindowSupport;
            if (windowSupport!=null)
            {
                // Both an added and a removed item are required, so a selection with nothing
                // deselected, such as the first one, is not reported.
                if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
                {
                    // Any item that is neither FieldsTab nor LabelsTab, including AllItemsTab,
                    // maps to TreeList.
                    var newTab = e.AddedItems[0].Equals(FieldsTab)
                        ? DbConfigEditorViewModel.ProjectTabEnum.FieldsList
                        : (e.AddedItems[0].Equals(LabelsTab)
                            ? DbConfigEditorViewModel.ProjectTabEnum.LabelsList
                            : DbConfigEditorViewModel.ProjectTabEnum.TreeList);

                    var oldTab = e.RemovedItems[0].Equals(FieldsTab)
                        ? DbConfigEditorViewModel.ProjectTabEnum.FieldsList
                        : (e.RemovedItems[0].Equals(LabelsTab)
                            ? DbConfigEditorViewModel.ProjectTabEnum.LabelsList
                            : DbConfigEditorViewModel.ProjectTabEnum.TreeList);

                    // The handler receives the sender, then the new tab and the old tab. For
                    // example, switching from FieldsTab to LabelsTab sends LabelsList then
                    // FieldsList.
                    windowSupport.OnEvent(WindowEventsEnum.SelectionChanged, sender, newTab, oldTab);
                }
            }
           
        }

    }
}
