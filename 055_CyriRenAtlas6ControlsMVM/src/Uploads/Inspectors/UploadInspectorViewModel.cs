/*
 * Inspector screen for editing one upload query: it loads the query into field and filter
 * inspectors, edits single fields or filters in a modal properties pane, and builds the final
 * query for preview, saving, running or snippet export. Every host interaction, including the
 * controller (Atlas) and popups, goes through IUploadInspectorCallback, so Atlas is null whenever
 * Callback is null. LoadQuery must be called before the editing or build commands, because these
 * read UploadQuery. Building goes through BuildQuery, which reports errors and returns null on
 * failure. Each command therefore checks for null before acting, and each uses CanBuildUploadQuery
 * as its can-execute test.
 */
using System;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Telerik.Windows.Controls;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.FieldEditors;
using CyriRen.Atlas6.Controls.MVM.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Uploads.Preview;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    public class UploadInspectorViewModel : ViewModelBase, ISnippetsLibraryManagerCallback, IInspectorEditField, IHelpSource, IUploadFieldInspectorCallback
    {
        string _title;
        /// <summary>
        /// Holds the field currently shown in the properties pane, so that its editing flag can be
        /// cleared when another field is opened.
        /// </summary>
        IEditField _lastEditField = null;

        readonly Navigation _addMoreNavigation = new Navigation();

        public UploadInspectorViewModel(IUploadInspectorCallback callback)
        {
            // Callback must be assigned before the lines below, because Atlas reads it and is
            // passed to the inspectors and the editor.
            Callback = callback;
            Fields = new UploadFieldInspectorViewModel(Atlas, this);
            Filters = new UploadFilterInspectorViewModel(Atlas, this);

            SaveAndRunLabel = "Run";
            SaveAndReturnLabel = "Save";

            // The hide and unhide lambdas read FieldPropertiesDialogParameter only when they are
            // invoked, so they work even though that property is assigned a few lines later.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
            {
                BrowseFieldTableAction = new Action<NewField>(Fields.OnBrowseFieldTable),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide()
            };

            FieldPropertiesNavigation = new Navigation();
            FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

            // The modal pane wraps the navigation, which already has the editor set as active.
            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesNavigation);

            CanSaveAndRun = true;
            CanSaveAndReturn = true;

            var atlas = Atlas;
            // The Sample instance has a null callback, so Atlas is null and no help is created.
            if (atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Upload.Inspector);
            }
        }

        public NewUploadQuery UploadQuery { get; set; }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        IUploadInspectorCallback Callback { get; set; }

        public static UploadInspectorViewModel Sample
        {
            get
            {
                try
                {
                    return new UploadInspectorViewModel(null)
                    {
                        Title = "Update AX Credit Limit",
                        BackCommand = new RelayCommand(() => { }),
                        Fields = UploadFieldInspectorViewModel.SampleTable,
                    };
                }
                catch(Exception e)
                {
                    // Any construction error is rethrown as a plain Exception whose message is the
                    // full text of the original exception.
                    throw new Exception(e.ToString());
                }
            }
        }

        public RelayCommand BackCommand { get; set; }

        public Navigation AddMoreNavigation
        {
            get { return _addMoreNavigation; }
        }

        public void LoadQuery(NewUploadQuery query)
        {
            UploadQuery = query;

            // Both inspectors receive the query even when it is null. The title is updated only
            // for a non-null query, so the previous title remains otherwise.
            Fields.LoadQuery(query);
            Filters.LoadQuery(query);

            if (UploadQuery != null)
            {
                Title = UploadQuery.Title;
            }
        }

        public UploadFieldInspectorViewModel Fields { get; set; }
        public UploadFilterInspectorViewModel Filters { get; set; }

        #region IInspectorEditField

        public void EditField(InspectorEditFieldParameter parameter)
        {
            var field = parameter.Field;
            var navigation = parameter.Navigation;

            // First clear the previously edited field and every edit field in the given
            // navigation. This ensures only the newly chosen field is marked as editing.
            if (_lastEditField != null)
                _lastEditField.IsEditing = false;

            _lastEditField = field;

            foreach (var selectedField in navigation.GetEditFields())
            {
                selectedField.IsEditing = false;
            }

            field.IsEditing = true;

            if (field is UploadFieldNode)
            {
                var fieldNode = (UploadFieldNode)field;

                // The owning template is the one whose UploadFields list contains this node's
                // field info. The editor needs both the query and that template.
                var template = UploadQuery.UploadTemplates.FirstOrDefault(item => item.UploadFields.Contains(fieldNode.Info));
                if (template == null)
                    throw new NullReferenceException("Editing upload field fail. Unable to find the field's template");

                var editFieldNode = new FieldEditorsBuilder(Atlas).BuildForUploadInspectorField(UploadQuery, template, fieldNode.Info, FieldPropertiesEditor.OnPick, ShowPopup, FieldPropertiesNavigation);
                FieldPropertiesEditor.SetActiveEditor(editFieldNode, true);
                FieldPropertiesEditor.Navigation = navigation;
            }
            else if (field is FilterNode)
            {
                FilterNode node = (FilterNode)field;

                var builder = new EditFilterEditorBuilder(Atlas, FieldPropertiesEditor, null);

                var editFilterNode = new FieldEditorsBuilder(Atlas).BuildForUploadInspectorFilter(node.Filter, builder);
                FieldPropertiesEditor.SetActiveEditor(editFilterNode, true);
                FieldPropertiesEditor.Navigation = navigation;
            }
            else
            {
                throw new Exception("Unsupported IEditField type: " + field.GetType());
            }

            // When the pane closes, the field leaves editing mode and the active editor is
            // cleared.
            FieldPropertiesDialogParameter.OnClose(() => {
                field.IsEditing = false;
                FieldPropertiesEditor.SetActiveEditor(null, false);
            });

            if (FieldPropertiesEditor != null)
            {
                // The navigation is reset to hold only the properties editor, so no earlier editor
                // page remains in the pane.
                FieldPropertiesNavigation.Clear();
                FieldPropertiesNavigation.Push(FieldPropertiesEditor);
                FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

                // If the dialog is already open, it stays up and simply shows the newly activated
                // editor instead of opening a second popup.
                if (!FieldPropertiesDialogParameter.IsOpen)
                {
                    FieldPropertiesDialogParameter.SetTitle("Properties");
                    Callback.ShowPopup(FieldPropertiesDialogParameter);
                }
            }
        }

        Navigation FieldPropertiesNavigation { get; set; }
        FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        #endregion

        #region PreviewCommand
        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();
                        if (query != null)
                        {
                            // The built query is resolved through the controller, and the
                            // resulting preview opens in a separate window.
                            var result = Atlas.ResolveUploadQuery(query);
                            var vm = new UploadPreviewViewModel(query, result);
                            Callback.ShowPopup(ShowDialogParameter.CreateWindow(vm).SetTitle("PREVIEW"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when previewing results", ex);
                    }
                },
                CanBuildUploadQuery);
            }
        }

        /// <summary>
        /// Errors are shown to the user here and the method returns null. Callers skip their action
        /// on null rather than handling an exception.
        /// </summary>
        public UploadQuery BuildQuery()
        {
            UploadQuery query = null;

            try
            {
                query = new NewUploadQueryBuilder(Atlas).BuildQuery(UploadQuery);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Upload query cannot be built", ex);
            }

            return query;
        }

        #endregion

        #region SaveAndReturnCommand

        public RelayCommand SaveAndReturnCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();

                        if (query != null)
                        {
                            // The query is inserted through the controller before the callback is
                            // told about it. SaveAndRunCommand below passes the query to its
                            // callback without inserting it.
                            Atlas.InsertUploadQuery(query);
                            Callback.OnSaveAndReturn(query);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to build upload query", ex);
                    }
                },
                CanBuildUploadQuery);
            }
        }

        #endregion

        #region SaveAndRunCommand

        public RelayCommand SaveAndRunCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();

                        if (query != null)
                            Callback.OnSaveAndRun(query);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to build upload query", ex);
                    }
                },
                CanBuildUploadQuery);
            }
        }

        public bool CanSaveAndReturn { get; set; }
        public bool CanSaveAndRun { get; set; }

        public string SaveAndRunLabel { get; set; }
        public string SaveAndReturnLabel { get; set; }

        #endregion

        /// <summary>
        /// Any exception from the builder's check counts as false, which disables every command
        /// that uses this test.
        /// </summary>
        bool CanBuildUploadQuery()
        {
            try
            {
                return NewUploadQueryBuilder.CanBuildUploadQuery(Atlas, UploadQuery);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region ShowQueryPropertiesCommand

        public RelayCommand ShowQueryPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The title is read-only in this properties view.
                    var vm = new UploadQueryPropertiesViewModel(Atlas, UploadQuery)
                    {
                        IsTitleEditable = false
                    };
                    Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(vm).SetTitle("PROPERTIES"));
                });
            }
        }

        #endregion

        #region SaveSnippetCommand

        public RelayCommand SaveSnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();
                        if (query != null)
                        {
                            // The built query is wrapped as the single query of a new snippet.
                            var snippet = new AtlasSnippet();
                            snippet.Queries.Add(query);

                            var vm = new SnippetsManagerViewModel(Atlas);
                            vm.ShowSave(query.Title, snippet);
                            Callback.ShowPopup(
                                // use wide here because save and descriptions not fit in normal pane
                                ShowDialogParameter.CreateWidePaneModal(vm)
                                                            .SetTitle("Save Snippet"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to save snippet", ex);
                    }
                },
                CanBuildUploadQuery);
            }
        }

        #endregion

        #region ShareSnippetCommand

        public RelayCommand ShareSnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();
                        if (query != null)
                        {
                            var snippet = new AtlasSnippet();
                            snippet.Queries.Add(query);

                            var vm = new SnippetsManagerViewModel(Atlas);
                            // Same flow as SaveSnippetCommand, except that the manager opens in
                            // share mode; the popup title is the same.
                            vm.ShowShare(query.Title, snippet);
                            Callback.ShowPopup(
                                // Use wide here because shared and descriptions not fit in normal pane
                                ShowDialogParameter.CreateWidePaneModal(vm)
                                                            .SetTitle("Save Snippet"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to save snippet", ex);
                    }
                },
                CanBuildUploadQuery);
            }
        }

        #endregion

        public HelpViewModel Help { get; set; }

        public IAtlasController Atlas
        {
            get
            {
                // Sample instances have no callback, so this returns null and dependent parts such
                // as Help are left unset.
                if (Callback == null)
                    return null;

                return Callback.Atlas;
            }
        }

        /// <summary>
        /// Forwards to the host callback. It also serves as the ShowPopup delegate given to the
        /// field editor builder in EditField.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            Callback.ShowPopup(parameter);
        }
    }
}
