/*
 * Drives the upload hub: it lists the batch tasks and upload queries read from the Atlas
 * controller, keeps track of one selected entry, and carries out the item actions (inspect, run,
 * delete, rename, preview, copy and paste snippets) that arrive through the item callback
 * interface. Update rebuilds both lists from the controller and clears the selection, and each
 * action that changes the document calls it afterwards. Inspector, runtime and new-upload windows
 * are opened through the hub callback, while confirmations and errors go through the controller's
 * view. Snippets pass through a temporary store under the upload key: copy writes to it and paste
 * reads from it and imports what it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.CommonClient;


namespace CyriRen.Atlas6.Controls.MVM.Uploads.Hub
{
    public class UploadHubViewModel : ViewModelBase, IUpdateListener, IHelpSource, IUploadHubItemCallback
    {
        #region Main lists

        private UploadHubItemViewModelBase _selectedTemplate;
        public ObservableCollection<BatchTaskHubItemViewModel> Batches { get; } = new ObservableCollection<BatchTaskHubItemViewModel>();
        public ObservableCollection2<UploadHubItemViewModel> UploadQueries { get; } = new ObservableCollection2<UploadHubItemViewModel>();

        /// <summary>
        /// Both arguments may be null, as Sample passes them; help is created only when a
        /// controller is given. One preview view model is made here and reused by every preview
        /// through the popup.
        /// </summary>
        public UploadHubViewModel(IAtlasController atlas, IUploadHubCallback callback)
        {
            Atlas = atlas;
            Callback = callback;

            Preview = new SnippetPreviewViewModel(Atlas);
            PreviewPopup = new PopupViewModel();
            PreviewPopup.Content = Preview;

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Hub);
            }
        }

        /// <summary>
        /// Both lists are cleared before the null check, so with no controller the hub is left
        /// empty. Null batch entries are skipped, and both lists are sorted by title.
        /// </summary>
        public void Update()
        {
            Batches.Clear();
            UploadQueries.Clear();
            IAtlasController atlas = Atlas;
            if (atlas != null)
            {
                Batches.AddRange(from batch in atlas.GetBatchTasks().Where(batchItem => batchItem != null)
                                 select new BatchTaskHubItemViewModel(this, batch.Title, batch) into batchItem
                                 orderby batchItem.Title
                                 select batchItem);
                UploadQueries.AddRange(from template in Atlas.GetUploadQueries()
                                       select new
                                       {
                                           // Maps the stored query type to a hub category: Update
                                           // and FindReplace keep their own, both table-data
                                           // import types become Journal, and Append or any other
                                           // type becomes Append.
                                           template = template,
                                           type = ((template.QueryType != QueryType.Append) ? ((template.QueryType == QueryType.Update) ? UploadQueryType.Update : ((template.QueryType == QueryType.FindReplace) ? UploadQueryType.FindReplace : (template.QueryType == QueryType.TableDataImport || template.QueryType == QueryType.TableDataImportExpansion) ? UploadQueryType.Journal : UploadQueryType.Append)) : UploadQueryType.Append)
                                       } into temp
                                       select new UploadHubItemViewModel(this, temp.template.Title, temp.template, temp.type) into template
                                       orderby template.Title
                                       select template);
                // The old item objects were discarded by the rebuild, so the selection is reset
                // through the setter.
                SelectedTemplate = null;
            }
        }

        public UploadHubItemViewModelBase SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            // Keeps at most one item highlighted: the old item is deselected before the field
            // changes and the new one is selected after. Assigning null just clears the highlight.
            set
            {
                if (SelectedTemplate != null)
                {
                    SelectedTemplate.IsSelected = false;
                }
                Set(() => SelectedTemplate, ref _selectedTemplate, value);
                if (SelectedTemplate != null)
                {
                    SelectedTemplate.IsSelected = true;
                }
            }
        }
        #endregion

        #region Presentation properties

        public IAtlasController Atlas { get; set; }
        private IUploadHubCallback Callback { get; set; }

        /// <summary>
        /// Design-time data: five batches and five uploads, with no controller or callback. Any
        /// failure is rethrown as a plain Exception whose message is the full text of the original.
        /// </summary>
        public static UploadHubViewModel Sample
        {
            get
            {
                try
                {
                    UploadHubViewModel uploadHubViewModel = new UploadHubViewModel(null, null);
                    for (int i = 0; i < 5; i++)
                    {
                        uploadHubViewModel.Batches.Add(BatchTaskHubItemViewModel.CreateSample("Batch" + (i + 1)));
                        uploadHubViewModel.UploadQueries.Add(UploadHubItemViewModel.CreateSample("Upload " + (i + 1)));
                    }
                    return uploadHubViewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion

        #region New
        /// <summary>
        /// CanExecute follows CanDesignUpload. Exceptions from the wizard are shown as an error
        /// instead of propagating.
        /// </summary>
        public RelayCommand NewCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    try
                    {
                        Callback.ShowNewUploadWizard();
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when creating a new upload", ex);
                    }
                }, () => CanDesignUpload);
            }
        }

        /// <summary>
        /// False whenever the controller or its state is null, as in Sample.
        /// </summary>
        public bool CanDesignUpload => (Atlas?.State?.CanAddUpload).GetValueOrDefault();

        public Visibility DesignUploadVisibility => CanDesignUpload ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        #region Help
        public HelpViewModel Help { get; set; }
        #endregion

        #region Licensing

        public bool IsUploadLicensed
        {
            get
            {
                var status = Atlas?.State;
                return status != null && status.IsUploadLicensed;
            }
        }

        /// <summary>
        /// The overlay shows whenever licensing cannot be confirmed, including when there is no
        /// controller or state.
        /// </summary>
        public Visibility UnlicensedOverlayVisibility => IsUploadLicensed ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region IUploadHubItemCallback implementation

        /// <summary>
        /// Dispatches on the concrete item type; an item of any other type does nothing. Runtime
        /// and Delete below follow the same pattern.
        /// </summary>
        public void Inspect(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnShowBatchInspector((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnShowTemplateInspector((UploadHubItemViewModel)item);
            }
        }

        public void Runtime(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnShowBatchRuntime((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnShowTemplateRuntime((UploadHubItemViewModel)item);
            }
        }

        public void Delete(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnDeleteBatch((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnDeleteTemplate((UploadHubItemViewModel)item);
            }
        }

        /// <summary>
        /// Re-entry guard: a Rename call that arrives while another is running returns at once.
        /// </summary>
        private bool _isRenaming;

        public void Rename(UploadHubItemViewModelBase item, string newTitle)
        {
            if (_isRenaming)
            {
                return;
            }
            try
            {
                _isRenaming = true;
                if (item is BatchTaskHubItemViewModel)
                {
                    OnRenameBatch((BatchTaskHubItemViewModel)item, newTitle);
                }
                else if (item is UploadHubItemViewModel)
                {
                    OnRenameTemplate((UploadHubItemViewModel)item, newTitle);
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to rename", ex);
            }
            finally
            {
                // Cleared in finally, so a failed rename does not block later ones.
                _isRenaming = false;
            }
        }
        #endregion

        #region Preview
        private SnippetPreviewViewModel Preview { get; set; }
        public PopupViewModel PreviewPopup { get; set; }

        /// <summary>
        /// A null or unknown item produces an error message instead of a preview.
        /// </summary>
        public void PreviewTemplate(UploadHubItemViewModelBase item)
        {
            if (item != null)
            {
                BatchTaskHubItemViewModel batchItem = item as BatchTaskHubItemViewModel;
                UploadHubItemViewModel templateItem = item as UploadHubItemViewModel;

                if (batchItem != null)
                {
                    PreviewBatchItem(batchItem);
                }
                else if (templateItem != null)
                {
                    PreviewUploadItem(templateItem);
                }
                else
                {
                    Atlas.ShowErrorMessage($"Failed to preview template{System.Environment.NewLine}Reason: Unknown type {item.GetType().Name}");
                }
            }
            else
            {
                Atlas.ShowErrorMessage("Failed to preview template" + System.Environment.NewLine + "Reason: Nothing selected");
            }
        }

        private void PreviewBatchItem(BatchTaskHubItemViewModel batchItem)
        {
            if (batchItem != null)
            {
                Preview.LoadBatchTask(batchItem.BatchTask);
                PreviewPopup.IsOpen = true;
            }
        }

        private void PreviewUploadItem(UploadHubItemViewModel uploadItem)
        {
            if (uploadItem != null)
            {
                // Upload items are marked selected before their preview loads; batch previews
                // leave selection as it is.
                uploadItem.IsSelected = true;
                Preview.LoadUploadQuery(uploadItem.Query);
                PreviewPopup.IsOpen = true;
            }
        }
        #endregion

        #region Paste Snippet
        public RelayCommand PasteSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Reads whatever was last stored under the upload key and imports it
                            // into the document.
                            var tempSnippet = Atlas.IO.GetTempSnippet(AtlasIO.TempSnippetUploadKey);
                            var importedSnippet = Atlas.ImportSnippet(tempSnippet);

                            if (importedSnippet != null)
                            {
                                // Update replaces every item object, so the imported entry is
                                // found by title among the new items; if several share that title,
                                // the first in sorted order is chosen.
                                Update();
                                // Select the item matching the first imported query
                                var query = importedSnippet.Queries.FirstOrDefault();
                                if (query is UploadQuery)
                                {
                                    var uploadQuery = (UploadQuery)query;
                                    SelectedTemplate = UploadQueries.FirstOrDefault(item => item.Title.Equals(uploadQuery.Title));
                                }
                                else if (query is BatchTask)
                                {
                                    var batchTask = (BatchTask)query;
                                    SelectedTemplate = Batches.FirstOrDefault(item => item.Title.Equals(batchTask.Title));
                                }

                                if (SelectedTemplate != null)
                                    SelectedTemplate.IsSelected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Unexpected exception when attempting to paste snippet", ex);
                        }
                    },
                () =>
                {
                    // Evaluated each time the command's state is queried; it reads the temporary
                    // store and enables paste only when it holds at least one upload query or
                    // batch task.
                    if (!CanDesignUpload)
                    {
                        return false;
                    }

                    var tempSnippet = Atlas.IO.GetTempSnippet(AtlasIO.TempSnippetUploadKey);
                    return tempSnippet != null && tempSnippet.Queries.Any(q => q is UploadQuery || q is BatchTask);
                });
            }
        }

        /// <summary>
        /// Wraps a single query in a new snippet and overwrites the temporary store under the
        /// upload key, which paste then reads.
        /// </summary>
        private void CopySnippet(IQuery query)
        {
            try
            {
                var snippet = AtlasSnippet.Create(new[] { query });
                SaveTempSnippet(snippet);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to copy snippet", ex);
            }
        }

        /// <summary>
        /// Null or unknown items give an error message, as in PreviewTemplate.
        /// </summary>
        public void CopySnippet(UploadHubItemViewModelBase item)
        {
            if (item != null)
            {
                BatchTaskHubItemViewModel batchItem = item as BatchTaskHubItemViewModel;
                UploadHubItemViewModel templateItem = item as UploadHubItemViewModel;

                if (templateItem != null)
                {
                    CopySnippet(templateItem.Query);
                }
                else if (batchItem != null)
                {
                    CopySnippet(batchItem.BatchTask);
                }
                else
                {
                    Atlas.ShowErrorMessage($"Failed to copy to snippet{System.Environment.NewLine}Reason: Unknown type {item.GetType().Name}");
                }
            }
            else
            {
                Atlas.ShowErrorMessage("Failed to copy to snippet" + System.Environment.NewLine + "Reason: Nothing selected");
            }
        }

        private void SaveTempSnippet(AtlasSnippet snippet)
        {
            Atlas.IO.SaveTempSnippet(AtlasIO.TempSnippetUploadKey, snippet);
        }

        #endregion

        #region Delete
        /// <summary>
        /// Deletes only on an explicit Yes, then rebuilds the lists, which also clears the
        /// selection.
        /// </summary>
        private void OnDeleteBatch(BatchTaskHubItemViewModel batch)
        {
            var result = Atlas.View.ShowMessage("Are you sure you want to delete the batch from the document?", "Confirm delete", 
                                                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Atlas.DeleteBatchTask(batch.BatchTask);
                Update();
            }
        }

        private void OnDeleteTemplate(UploadHubItemViewModel query)
        {
            var result = Atlas.View.ShowMessage("Are you sure you want to delete the upload query from the document?", "Confirm delete", 
                                                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Atlas.DeleteUploadQuery(query.Query);
                Update();
            }
        }

        #endregion

        #region Rename
        /// <summary>
        /// Titles are compared with string.Equals, which is case-sensitive, so "Sales" and "sales"
        /// do not clash. The check includes the item's own current title, so renaming to the same
        /// title also asks for confirmation.
        /// </summary>
        private void OnRenameTemplate(UploadHubItemViewModel item, string newTitle)
        {
            bool confirmReplace = Atlas.AtlasAddIn.DocumentQueryManager.GetUploadQueries().Any(template => template.Title.Equals(newTitle));
            bool proceed = true;

            if (confirmReplace)
            {
                proceed = (Atlas.View.ShowMessage($"Another template with the title '{newTitle}' already exists. Do you wish to replace it?",
                                                        "Replace existing", MessageBoxButton.YesNo,
                                                        MessageBoxImage.Question) == MessageBoxResult.Yes);
            }

            if (proceed)
            {
                // The rename removes the query from the document, changes the title on the same
                // object and inserts it again, then rebuilds the lists.
                UploadQuery query = item.Query;
                Atlas.DeleteUploadQuery(query);
                query.Title = newTitle;
                Atlas.InsertUploadQuery(query);
                Update();
            }
        }

        /// <summary>
        /// Same flow as OnRenameTemplate, but checks batch titles and stores the batch back with
        /// SaveBatchTask.
        /// </summary>
        private void OnRenameBatch(BatchTaskHubItemViewModel item, string newTitle)
        {
            var confirmReplace = Atlas.AtlasAddIn.DocumentQueryManager.GetBatchTasks()
                                                             .Any(batch => batch.Title.Equals(newTitle));

            var proceed = true;
            if (confirmReplace)
            {
                proceed = (Atlas.View.ShowMessage($"Another batch with the title '{newTitle}' already exists. Do you wish to replace it?",
                                                   "Replace existing", MessageBoxButton.YesNo,
                                                   MessageBoxImage.Question) == MessageBoxResult.Yes);
            }
            if (proceed)
            {
                BatchTask batch = item.BatchTask;
                Atlas.DeleteBatchTask(batch);
                batch.Title = newTitle;
                Atlas.SaveBatchTask(batch);
                Update();
            }
        }
        #endregion

        #region Inspect
        /// <summary>
        /// Inspector and runtime windows are opened through the hub callback; the helpers below do
        /// the same, and any exception is shown with its own message instead of escaping to the
        /// caller.
        /// </summary>
        private void OnShowBatchInspector(BatchTaskHubItemViewModel batch)
        {
            try
            {
                Callback.ShowBatchInspector(batch.BatchTask);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }

        private void OnShowBatchRuntime(BatchTaskHubItemViewModel batch)
        {
            try
            {
                Callback.ShowBatchRuntime(batch.BatchTask);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }

        private void OnShowTemplateInspector(UploadHubItemViewModel uploadQuery)
        {
            try
            {
                Callback.ShowUploadInspector(uploadQuery.Query);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }

        private void OnShowTemplateRuntime(UploadHubItemViewModel uploadQuery)
        {
            try
            {
                Callback.ShowUploadRuntime(uploadQuery.Query);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }
        #endregion
    }
}
