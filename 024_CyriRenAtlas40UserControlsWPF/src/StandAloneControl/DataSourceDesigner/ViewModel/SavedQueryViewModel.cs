/*
 * Checkable tree-node view model wrapping one saved query. Name, file name, shared flag and query
 * type are read through from the wrapped query on each access, and every change to IsChecked is
 * reported to the supplied check-change manager before the property change is raised, so the
 * manager sees the new state first.
 */
using System;
using System.IO;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    public class SavedQueryViewModel : NodeViewModel, ICheckable
    {
        private readonly AtlasSavedQuery _query;
        private readonly ICheckChangeManager _checkChange;
        private bool _isChecked;

        public SavedQueryViewModel(AtlasSavedQuery query, ICheckChangeManager checkChange)
        {
            _query = query;
            _checkChange = checkChange;
        }

        public String FileName
        {
            get
            {
                return _query.QueryName;
            }
        }

        public String Name
        {
            get
            {
                // For example a query name "folder/report.q" gives "report.q"; only the last path
                // segment is shown.
                return Path.GetFileName(FileName);
            }
        }

        public Boolean IsShared
        {
            get
            {
                return _query.IsShared;
            }
        }

        public QueryType QueryType
        {
            get
            {
                return _query.QueryType;
            }
        }

        public Boolean IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                // The manager is notified on every set, even when the value does not change, and
                // before RaisePropertyChanged.
                _checkChange.OnCheckChanged(this);
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Plain auto-property; it does not stop IsChecked from being set.
        /// </summary>
        public Boolean IsCheckable
        {
            get;
            set;
        }

        public AtlasSavedQuery GetSavedQuery()
        {
            return _query;
        }
    }
}
