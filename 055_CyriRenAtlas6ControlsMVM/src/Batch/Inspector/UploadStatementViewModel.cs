/*
 * Exposes an upload step for the batch list, holding the split-by key and upload query for binding
 * and mirroring both into the underlying UploadStatement. Editing is enabled and routed to the
 * parent's upload inspector, while duplication is disabled.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class UploadStatementViewModel : StatementViewModel
    {
        private string _splitByColumnFieldKey;

        private readonly UploadStatement _statement;

        private UploadQuery _uploadQuery;

        public UploadStatementViewModel()
        {
            _statement = new UploadStatement();
            CanEdit = true;
        }

        public string SplitByColumnFieldKey
        {
            get { return _splitByColumnFieldKey; }
            set
            {
                Set(() => SplitByColumnFieldKey, ref _splitByColumnFieldKey, value);
                _statement.SplitByColumnFieldKey = value;
                // Raised for all properties so that dependent bindings such as Title refresh.
                RaisePropertyChanged(string.Empty);
            }
        }

        public override Statement Statement => _statement;

        public override string Title => UploadQuery.Title;

        public UploadQuery UploadQuery
        {
            get { return _uploadQuery; }
            set
            {
                Set(() => UploadQuery, ref _uploadQuery, value);
                _statement.UploadQuery = value;
                // The underlying statement's title is copied from the query only when a query is
                // assigned. Setting null keeps the previous title.
                if (value != null) { _statement.Title = value.Title; }
                RaisePropertyChanged(string.Empty);
            }
        }

        public RelayCommand InspectCommand => new RelayCommand(() => ParentHost.OnInspectUploadStatement(this));

        /// <summary>
        /// Edit and Inspect run the same action, so the edit button opens the inspector through
        /// ParentHost.
        /// </summary>
        public override RelayCommand EditCommand => InspectCommand;

        public override RelayCommand DuplicateCommand => new RelayCommand(() => { }, () => false);

        public override string EditToolTip => "Inspect upload template";
    }
}
