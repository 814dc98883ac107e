/*
 * Lets the user pick one upload type (Append, Update, Find/Replace, Journal or Batch) and a title
 * for a new upload, validates the title, and passes both to a callback. Each type is a
 * NewUploadTypeNode that calls OnTypeSelected when it becomes selected. That handler clears every
 * other node across both lists so that only one stays selected, and it keeps a user-entered title
 * in step with the chosen type. Until the user types a title, Title is derived from TitleFormat
 * and the selected type's label. Validation is exposed through IDataErrorInfo for Title and also
 * gates ActionCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions
{
    public class NewUploadOptionsViewModel : ViewModelBase, IDataErrorInfo, IHelpSource
    {
        /// <summary>
        /// Once formatted with a label, the pattern matches that label only at the end of the
        /// title.
        /// </summary>
        private const string UPLOAD_LABEL_PATTERN = @"{0}$";
        private string _title;
        private readonly List<NewUploadTypeNode> _uploadTypes = new List<NewUploadTypeNode>();
        private readonly List<NewUploadTypeNode> _batchTypes = new List<NewUploadTypeNode>();

        public NewUploadOptionsViewModel(IAtlasController atlas, INewUploadOptionsCallback callback, NewUploadType uploadType, string titleFormat)
        {
            Atlas = atlas;
            Callback = callback;
            TitleFormat = titleFormat;
            // Without a controller no titles are known, so no title counts as a duplicate. With a
            // controller, the titles of existing upload queries and batch tasks are both treated
            // as taken.
            var batches = Atlas != null ? Atlas.GetBatchTasks().Select(task => task.Title) : Enumerable.Empty<string>();
            var uploadQueries = Atlas != null ? Atlas.GetUploadQueries().Select(query => query.Title) : Enumerable.Empty<string>();
            ExistingTitles = uploadQueries.Concat(batches).ToList();

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.ToolBox);
            }

            // Both lists must be filled before any node is selected, because OnTypeSelected
            // deselects across both of them.
            UploadTypes.AddRange(new[] { NewUploadType.Append, NewUploadType.Update, NewUploadType.FindReplace, NewUploadType.Journal }
                .Select(type => new NewUploadTypeNode(type, OnTypeSelected)));
            BatchTypes.Add(new NewUploadTypeNode(NewUploadType.Batch, OnTypeSelected));

            // Falls back to the first upload type when the requested type is not in UploadTypes.
            // Batch is only in BatchTypes, so asking for Batch preselects Append. Setting
            // IsSelected fires OnTypeSelected, which records SelectedUploadType.
            var selectedType = UploadTypes.FirstOrDefault(type => type.Type == uploadType) ?? UploadTypes.FirstOrDefault();
            if (selectedType != null) selectedType.IsSelected = true;
        }

        private NewUploadTypeNode SelectedUploadType { get; set; }
        private void OnTypeSelected(NewUploadTypeNode type)
        {
            var oldType = SelectedUploadType;
            // This is a reference comparison, so reselecting the same node does nothing.
            var changed = oldType != type;

            if (changed)
            {
                // Setting the other nodes to false does not re-enter this method, because nodes
                // only call back when turned on.
                foreach (var otherType in UploadTypes.Concat(BatchTypes).Where(t => t != type))
                {
                    otherType.IsSelected = false;
                }
                SelectedUploadType = type;
                // Only a title the user has set is rewritten; a derived title follows the new type
                // by itself. Example: with _title 'Sales Append', switching to Update builds the
                // pattern 'Append$' and gives 'Sales Update', while 'Append sales' is left
                // unchanged.
                if (!string.IsNullOrEmpty(_title) && oldType != null)
                {
                    var newLabel = GetUploadTypeLabel(type);
                    var oldLabel = GetUploadTypeLabel(oldType);
                    var closeMatchPattern = string.Format(UPLOAD_LABEL_PATTERN, oldLabel);
                    // The evaluator returns newLabel verbatim, so nothing in it is read as a
                    // replacement pattern.
                    _title = Regex.Replace(_title, closeMatchPattern, m => newLabel);
                }
                // Raised even when _title was not rewritten, because the derived title depends on
                // the selected type.
                RaisePropertyChanged(() => Title);
            }
        }

        private List<string> ExistingTitles { get; set; }

        public IAtlasController Atlas { get; set; }
        public INewUploadOptionsCallback Callback { get; set; }

        public static NewUploadOptionsViewModel Sample
        {
            get
            {
                try
                {
                    return new NewUploadOptionsViewModel(null, null, NewUploadType.Append, "New {0}");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand ActionCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Sends the current title, which may be the derived one, together with the
                        // type of the node whose IsSelected flag is set.
                        Callback.OnSelectNew(Title, GetSelectedType().Type);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to create new upload", e);
                    }
                }
                    , () => string.IsNullOrEmpty(GetTitleErrors()) && GetSelectedType() != null
                    );
            }
        }

        private string GetTitleErrors()
        {
            if (string.IsNullOrWhiteSpace(Title))
            {
                return "Title must be specified.";
            }

            // Derived titles are checked too. Matching ignores case under the invariant culture,
            // and the message quotes the stored spelling: Title 'new append' against an existing
            // 'New Append' gives "'New Append' already exists."
            var existing = ExistingTitles.FirstOrDefault(title =>
                string.Equals(title, Title, StringComparison.InvariantCultureIgnoreCase));
            if (!string.IsNullOrWhiteSpace(existing))
            {
                return string.Format("'{0}' already exists.", existing);
            }

            return null;
        }

        private NewUploadTypeNode GetSelectedType()
        {
            return UploadTypes.Concat(BatchTypes).FirstOrDefault(t => t.IsSelected);
        }

        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_title))
                {
                    // With TitleFormat 'New {0}' and Append selected, this returns 'New Append'.
                    return string.Format(TitleFormat, GetUploadTypeLabel(GetSelectedType()));
                }
                return _title;
            }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        private string GetUploadTypeLabel(NewUploadTypeNode uploadType)
        {
            string label = "Upload";
            // A null node maps to 'Upload', and any enum value not listed here throws.
            switch (uploadType?.Type)
            {
                case NewUploadType.Append:
                    label = "Append";
                    break;
                case NewUploadType.Update:
                    label = "Update";
                    break;
                case NewUploadType.FindReplace:
                    label = "Replace";
                    break;
                case NewUploadType.Journal:
                    label = "Journal";
                    break;
                case NewUploadType.Batch:
                    label = "Batch";
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return label;
        }

        private string TitleFormat { get; set; }

        public List<NewUploadTypeNode> UploadTypes
        {
            get { return _uploadTypes; }
        }

        public List<NewUploadTypeNode> BatchTypes
        {
            get { return _batchTypes; }
        }

        public string this[string columnName]
        {
            get
            {
                if (!string.IsNullOrEmpty(columnName))
                {
                    // Only Title is validated; every other column reports no error.
                    if (columnName.Equals(GetPropertyName(() => Title)))
                    {
                        return GetTitleErrors();
                    }
                }
                return null;
            }
        }

        public string Error { get; private set; }

        public HelpViewModel Help { get; set; }
    }
}
