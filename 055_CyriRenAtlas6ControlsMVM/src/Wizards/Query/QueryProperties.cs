/*
 * Wizard settings for a whole query: the record limit, manual refresh, refresh on document open
 * and metadata. Load reads them from a ClientQuery and Build writes them back. The record limit is
 * stored both on the first server query and on each master query.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class QueryProperties : ViewModelBase, IQueryProperties
    {
        private bool _isLimitRecord;
        /// <summary>
        /// Used when the limit is switched on without a value being loaded; Load replaces it when a
        /// stored limit exists.
        /// </summary>
        private uint _recordLimit = 10;
        private bool _isManualRefresh;
        private bool _isRefreshOnDocumentOpen;

        public QueryProperties()
        {
            MetaData = new MetaDataViewModel();
        }

        public bool IsLimitRecord
        {
            get { return _isLimitRecord; }
            set { Set(() => IsLimitRecord, ref _isLimitRecord, value); }
        }

        public uint RecordLimit
        {
            get { return _recordLimit; }
            set { Set(() => RecordLimit, ref _recordLimit, value); }
        }

        public static QueryProperties Sample
        {
            get
            {
                return new QueryProperties();
            }
        }

        public bool IsManualRefresh
        {
            get { return _isManualRefresh; }
            set { Set(() => IsManualRefresh, ref _isManualRefresh, value); }
        }

        public bool IsRefreshOnDocumentOpen
        {
            get { return _isRefreshOnDocumentOpen; }
            set { Set(() => IsRefreshOnDocumentOpen, ref _isRefreshOnDocumentOpen, value); }
        }

        public MetaDataViewModel MetaData
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the refresh flags and metadata even when there is no server query, in which case
        /// the record limits are left untouched.
        /// </summary>
        public void Build(ClientQuery clientQuery)
        {
            // Find the very first primary master query to set the record limit
            IServerQuery firstTopServerQuery = clientQuery.UnionQuery.MasterQueries.SelectMany(master=>master.ServerQueries).FirstOrDefault();
            if (firstTopServerQuery != null)
            {
                if (IsLimitRecord)
                {
                    // When the limit is on, the same value goes to the first server query and to
                    // every master query; when it is off, all of them are cleared to null.
                    firstTopServerQuery.RecordLimit = RecordLimit;
                    foreach (IMasterQuery master in clientQuery.UnionQuery.MasterQueries)
                    {
                        master.RecordLimit = RecordLimit;
                    }
                }
                else
                {
                    firstTopServerQuery.RecordLimit = null;
                    foreach (IMasterQuery master in clientQuery.UnionQuery.MasterQueries)
                    {
                        master.RecordLimit = null;
                    }
                }
            }

            clientQuery.IsManualRefresh = IsManualRefresh;
            clientQuery.IsRefreshOnOpen = IsRefreshOnDocumentOpen;

            // Creates the model metadata if the query has none, so UpdateModel always has a
            // target.
            MetaData metaData = clientQuery.MetaData ?? (clientQuery.MetaData = new MetaData());
            MetaData.UpdateModel(metaData);
        }

        /// <summary>
        /// The limit is read from the primary master first and falls back to its first server
        /// query. If the primary master has no server queries, IsLimitRecord and RecordLimit keep
        /// their current values.
        /// </summary>
        public void Load(ClientQuery clientQuery)
        {
            IMasterQuery primaryMaster = clientQuery.UnionQuery.PrimaryMasterQuery;
            IServerQuery topServerQuery = primaryMaster.ServerQueries.FirstOrDefault();
            if (topServerQuery != null)
            {
                if (primaryMaster.RecordLimit != null)
                {
                    IsLimitRecord = true;
                    RecordLimit = primaryMaster.RecordLimit.Value;
                }
                else if (topServerQuery.RecordLimit != null)
                {
                    IsLimitRecord = true;
                    RecordLimit = topServerQuery.RecordLimit.Value;
                }
                else
                {
                    IsLimitRecord = false;
                }
            }

            IsManualRefresh = clientQuery.IsManualRefresh;
            IsRefreshOnDocumentOpen = clientQuery.IsRefreshOnOpen;

            // Without stored metadata the existing MetaData view model is kept as it is.
            if (clientQuery.MetaData != null)
            {
                MetaData.Load(clientQuery.MetaData);
            }
        }
    }
}
