/*
 * Represents one connection name gathered from many queries, the queries that use it, and the
 * service name it should map to. The parent view model sets IsError. Setting TargetServiceName
 * also raises a change notice for the derived IsMatched, so views bound to either property stay in
 * step.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM
{
    // Grouped view model for connections
    public class ConnectionGroup : ViewModelBase
    {
        private bool _isError;
        private string _targetServiceName;

        public ConnectionGroup(string originalConnectionName, List<QueryItem> queries, VerifyConnectionViewModel parent)
        {
            Parent = parent;
            OriginalConnectionName = originalConnectionName;
            Queries = queries;
        }
        public string OriginalConnectionName { get; set; }

        public VerifyConnectionViewModel Parent { get; set; }

        public List<QueryItem> Queries { get; }

        public bool IsError
        {
            get { return _isError; }
            set { Set(() => IsError, ref _isError, value); }
        }

        public bool IsMatched => !string.IsNullOrEmpty(TargetServiceName);

        public string TargetServiceName
        {
            get { return _targetServiceName; }
            set
            {
                // MvvmLight's Set returns true only when the value actually changed. IsMatched is
                // re-announced only then. Any non-empty name counts as matched, so null or ""
                // gives false.
                if (Set(() => TargetServiceName, ref _targetServiceName, value))
                {
                    RaisePropertyChanged(() => IsMatched);
                }
            }
        }
    }
}
