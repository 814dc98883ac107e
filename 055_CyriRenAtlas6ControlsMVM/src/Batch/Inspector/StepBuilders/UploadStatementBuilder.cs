/*
 * Builds the upload step of a batch inspector. It lists the controller's upload queries, tracks
 * the one the user picks, and lets the user choose one column of that query to split the upload
 * by. UploadQueryItem objects call back into the builder through OnSelected and OnPreviewQuery.
 * These calls drive SelectedUpload and a snippet preview popup that has next and previous
 * navigation. In edit mode the builder works on the existing statement's query instead of a list.
 * CanBuildStep decides whether Build may run, and Build writes the chosen query and split column
 * key into the statement view model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    /// <summary>
    /// Acts as the callback for every UploadQueryItem it creates, passing itself to each item's
    /// constructor, so selection and preview clicks on list items come back to this builder.
    /// </summary>
    public class UploadStatementBuilder : StatementBuilderBase, IUploadQueryItemCallback
    {
        /// <summary>
        /// The item chosen for the step; OnSelected sets it and Build reads its UploadQuery in
        /// non-edit mode.
        /// </summary>
        private UploadQueryItem _selectedUpload;
        /// <summary>
        /// The item currently shown in the preview popup, kept apart from the selection so
        /// next/previous navigation can move through the list without changing what the step will
        /// use.
        /// </summary>
        private UploadQueryItem _previewedUpload;

        private SnippetPreviewViewModel Preview { get; set; }
        public PopupViewModel PreviewPopup { get; set; }

        private IAtlasController Atlas { get; set; }
        public UploadStatementViewModel Statement { get; set; }
        public bool IsEditing { get; set; }
        public override string Title { get { return "Upload"; } }

        public UploadQueryItem SelectedUpload
        {
            get
            {
                return _selectedUpload;
            }
            set
            {
                // Set returns true only when the value actually changes, so picking the same
                // upload again keeps the chosen split column.
                if (Set(() => SelectedUpload, ref _selectedUpload, value))
                {
                    // A column from the previous upload would not belong to the new one, so the
                    // choice is dropped before the column list is rebuilt.
                    SplitByColumn = null;
                    if (value != null)
                    {
                        UploadQuery uploadQuery = value.UploadQuery;
                        this.BuildSplitByColumns(uploadQuery);
                    }
                    // IsSplitAllowed depends on SelectedUpload but has no setter of its own, so
                    // its change has to be announced here.
                    RaisePropertyChanged(() => IsSplitAllowed);
                }
            }
        }

        /// <summary>
        /// Flattens the columns of all templates of the query into one list, in template order; two
        /// templates with 3 and 2 columns give 5 items, and repeated keys are kept. The list is
        /// cleared first so columns of an earlier upload do not remain.
        /// </summary>
        private void BuildSplitByColumns(UploadQuery uploadQuery)
        {
            var list = uploadQuery.UploadTemplates.SelectMany(template => template.Columns).Select(column => new UploadColumnItem
            {
                Name = column.Field.Name,
                Label = column.Field.Label,
                Key = column.FieldKey,
            });

            UploadColumns.Clear();
            UploadColumns.AddRange(list);
        }

        private bool _isSplitByColumn;
        public bool IsSplitByColumn
        {
            get { return _isSplitByColumn; }
            set { Set(() => IsSplitByColumn, ref _isSplitByColumn, value); }
        }
        /// <summary>
        /// In edit mode the statement's own query already supplies the columns, so splitting is
        /// allowed there without a selection.
        /// </summary>
        public bool IsSplitAllowed
        {
            get
            {
                return (IsEditing || SelectedUpload != null);
            }
        }

        private UploadColumnItem _splitByColumn;
        public UploadColumnItem SplitByColumn
        {
            get { return _splitByColumn; }
            set { Set(() => SplitByColumn, ref _splitByColumn, value); }
        }

        private readonly ObservableCollection<UploadColumnItem> _uploadColumns = new ObservableCollection<UploadColumnItem>();
        public ObservableCollection<UploadColumnItem> UploadColumns { get { return _uploadColumns; } }



        private readonly ObservableCollection<UploadQueryItem> _uploadQueries = new ObservableCollection<UploadQueryItem>();
        public ObservableCollection<UploadQueryItem> UploadQueries { get { return _uploadQueries; } }

        /// <summary>
        /// Design-time instance with no controller and three sample uploads, the second one
        /// selected.
        /// </summary>
        public static UploadStatementBuilder Sample
        {
            get
            {
                var builder = new UploadStatementBuilder(null, new UploadStatementViewModel(), false);
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 1"), builder));
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 2"), builder));
                builder.UploadQueries.Add(new UploadQueryItem(NewUploadQuery.CreateSampleUploadQuery("Upload 3"), builder));
                builder.SelectedUpload = builder.UploadQueries[1];
                return builder;
            }
        }

        /// <summary>
        /// Can run only while the previewed item is still in the list and is not the last one.
        /// Running it moves to the item at index + 1, marks that item selected and loads its query
        /// into the preview; any exception is shown through the controller instead of being thrown.
        /// </summary>
        private RelayCommand PreviewNextCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            int index = UploadQueries.IndexOf(_previewedUpload);
                            UploadQueryItem uploadQuery = UploadQueries[index + 1];
                            _previewedUpload = uploadQuery;
                            uploadQuery.IsSelected = true;
                            Preview.LoadUploadQuery(uploadQuery.UploadQuery);
                        }
                        catch (Exception exception)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when navigating to next upload template", exception);
                        }
                    },
                    () => _previewedUpload != null && UploadQueries.Contains(_previewedUpload) && Object.ReferenceEquals(UploadQueries.Last(), _previewedUpload) == false);
            }
        }
        /// <summary>
        /// Mirror of PreviewNextCommand: it is disabled on the first item and moves to index - 1.
        /// </summary>
        private RelayCommand PreviewPreviousCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            int index = UploadQueries.IndexOf(_previewedUpload);
                            UploadQueryItem uploadQuery = UploadQueries[index - 1];
                            _previewedUpload = uploadQuery;
                            uploadQuery.IsSelected = true;
                            Preview.LoadUploadQuery(uploadQuery.UploadQuery);
                        }
                        catch (Exception exception)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when navigating to previous upload template", exception);
                        }
                    },
                    () => _previewedUpload != null && UploadQueries.Contains(_previewedUpload) && Object.ReferenceEquals(UploadQueries.First(), _previewedUpload) == false);
            }
        }

        /// <summary>
        /// The controller may be null, as in Sample; help is then not created and no upload queries
        /// are loaded.
        /// </summary>
        public UploadStatementBuilder(IAtlasController atlas, UploadStatementViewModel statement, bool isEditing)
        {
            Atlas = atlas;
            if (atlas != null)
            {
                Help = Common.HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Batch.UploadStep);
            }
            Statement = statement;
            IsEditing = isEditing;
            // The preview gets its next and previous commands before it is placed in the popup, so
            // navigation works from the first time it opens.
            Preview = new SnippetPreviewViewModel(atlas);
            Preview.NextCommand = PreviewNextCommand;
            Preview.PreviousCommand = PreviewPreviousCommand;

            PreviewPopup = new PopupViewModel();
            PreviewPopup.Content = Preview;
                

            // When editing, the split column stored in the statement is found by key, ignoring
            // case. IsSplitByColumn is switched on only if a column with that key still exists;
            // otherwise the split stays off.
            if (isEditing)
            {
                BuildSplitByColumns(statement.UploadQuery);
                if (!String.IsNullOrWhiteSpace(statement.SplitByColumnFieldKey))
                {
                    SplitByColumn = UploadColumns.FirstOrDefault(col => col.Key.Equals(statement.SplitByColumnFieldKey, StringComparison.InvariantCultureIgnoreCase));
                    if (SplitByColumn != null)
                    {
                        IsSplitByColumn = true;
                    }
                }
            }
            else
            {
                // A new step starts from the controller's full list of upload queries, each
                // wrapped with this builder as its callback.
                if (Atlas != null)
                {
                    UploadQueries.AddRange(Atlas.GetUploadQueries().Select(item => new UploadQueryItem(item, this)));
                }
            }
        }

        /// <summary>
        /// Returns the same Statement object it was given, now updated.
        /// </summary>
        public override StatementViewModel Build()
        {
            UploadStatementViewModel result = this.Statement;
            if (!IsEditing)
            {
                // In non-edit mode this needs SelectedUpload to be set, which CanBuildStep checks.
                // It stores what ObjectCopier.Clone returns for the selected query, not the list
                // item's own query object.
                Statement.UploadQuery = ObjectCopier.Clone(SelectedUpload.UploadQuery);
            }
            // An empty key means no split; it is written when splitting is off or no column was
            // chosen, so an earlier key in an edited statement is cleared.
            if (IsSplitByColumn && SplitByColumn != null)
            {
                result.SplitByColumnFieldKey = SplitByColumn.Key;
            }
            else
            {
                result.SplitByColumnFieldKey = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// A new step needs a selected upload; in both modes an active split must also have a
        /// column.
        /// </summary>
        public override bool CanBuildStep()
        {
            if (!IsEditing)
            {
                var atLeastOneSelect = SelectedUpload != null;
                var splitByColumnIsValid = !IsSplitByColumn || (IsSplitByColumn && SplitByColumn != null);
                return atLeastOneSelect && splitByColumnIsValid;
            }
            else
            {
                var splitByColumnIsValid = !IsSplitByColumn || (IsSplitByColumn && SplitByColumn != null);
                return splitByColumnIsValid;
            }
        }

        /// <summary>
        /// Records which item is previewed so the next and previous commands know where to move
        /// from, then loads it and opens the popup.
        /// </summary>
        public void OnPreviewQuery(UploadQueryItem item)
        {
            _previewedUpload = item;
            Preview.LoadUploadQuery(item.UploadQuery);
            PreviewPopup.IsOpen = true;
        }

        /// <summary>
        /// Clears IsSelected on the previous item when a different one is chosen, so the old entry
        /// is not left marked.
        /// </summary>
        public void OnSelected(UploadQueryItem query)
        {
            if (SelectedUpload != null && Object.ReferenceEquals(SelectedUpload, query) == false)
            {
                SelectedUpload.IsSelected = false;
            }
            SelectedUpload = query;
        }
    }

    /// <summary>
    /// One column offered as a split choice; Key is the value stored in SplitByColumnFieldKey.
    /// </summary>
    public class UploadColumnItem : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { Set(() => IsSelected, ref _isSelected, value); } }

        public string Key { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }
    }
}
