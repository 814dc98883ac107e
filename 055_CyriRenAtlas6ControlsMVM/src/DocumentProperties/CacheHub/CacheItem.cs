/*
 * Wraps one cache definition as a bindable list row. It copies the definition's name and query and
 * builds start, end and elapsed status lines from the query's cache record. Its commands mostly
 * hand the row back to the parent list view model to edit, delete, browse, refresh, rename or
 * duplicate it. Each definition passed to UpdateCache re-derives the status, so the parent can
 * reuse one row across list rebuilds. View state such as IsExpanded and IsRenameMode lives only
 * here.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub
{
    public class CacheItem : ViewModelBase
    {
        /// <summary>
        /// A null cache is accepted and leaves Cache, CacheName and Query unset, as the design-time
        /// sample rows do.
        /// </summary>
        public CacheItem(CacheDefinition cache, CacheListViewModel parentHost)
        {
            ParentHost = parentHost;
            UpdateCache(cache);
        }

        public bool IsReadOnly
        {
            get { return Cache.IsReadOnly; }
        }

        /// <summary>
        /// Called by the constructor and by the parent's list rebuild. A null definition is
        /// ignored, so the row keeps its previous data.
        /// </summary>
        public void UpdateCache(CacheDefinition cache)
        {
            if (cache != null)
            {
                Cache = cache;
                CacheName = cache.CacheName;
                Query = cache.CacheQuery;
                RefreshStatus();
            }
        }

        /// <summary>
        /// Rebuilds the status lines from the query's cache record rather than from Cache. Elapsed
        /// is End minus Start in the short TimeSpan format: a 01:30 start and a 03:45 end give
        /// 2:15:00. Assigning StatusMessage also refreshes HasError.
        /// </summary>
        public void RefreshStatus()
        {
            Status.Clear();
            Status.Add(new StatusItem(AtlasLabel.Instance.Start + ": ", Query.Cache.StartTime.ToString("g")));
            Status.Add(new StatusItem(AtlasLabel.Instance.End + ": ", Query.Cache.EndTime.ToString("g")));
            Status.Add(new StatusItem(AtlasLabel.Instance.Elapsed + ": ", (Query.Cache.EndTime - Query.Cache.StartTime).ToString("g")));
            StatusMessage = Query.Cache.Status;
        }

        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(() => IsExpanded, ref _isExpanded, value); }
        }

        /// <summary>
        /// True whenever the cache record reported any non-empty status text.
        /// </summary>
        public bool HasError
        {
            get { return !string.IsNullOrEmpty(StatusMessage); }
        }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { Set(() => IsRefreshing, ref _isRefreshing, value); }
        }

        public ClientQuery Query { get; set; }

        public CacheDefinition Cache { get; set; }

        private string _cacheName;

        public string CacheName
        {
            get { return _cacheName; }
            set { Set(() => CacheName, ref _cacheName, value); }
        }

        public CacheListViewModel ParentHost { get; private set; }

        /// <summary>
        /// Each access builds a new command that forwards this row to the parent's edit command.
        /// ParentHost is null-checked before the other conditions.
        /// </summary>
        public RelayCommand EditCacheCommand
        {
            get
            {
                return new RelayCommand(
                    () => ParentHost.EditCacheCommand.Execute(this),
                    () => ParentHost != null && ParentHost.IsDesignCacheAllowed && !IsReadOnly);
            }
        }

        public RelayCommand DeleteCacheCommand
        {
            get
            {
                return new RelayCommand(
                    () => ParentHost.DeleteCacheCommand.Execute(this),
                    () => ParentHost != null && ParentHost.IsDesignCacheAllowed && !IsReadOnly);
            }
        }

        /// <summary>
        /// Browsing has no can-execute condition, so it stays enabled for read-only caches.
        /// </summary>
        public RelayCommand BrowseCacheCommand
        {
            get { return new RelayCommand(() => ParentHost.OnBrowseCache(this)); }
        }

        public RelayCommand RefreshCacheCommand
        {
            get { return new RelayCommand(() => ParentHost.OnRefreshCache(this), () => !IsReadOnly); }
        }

        /// <summary>
        /// The parameter is the proposed name. The parent decides whether it is allowed, and on
        /// rejection the shown name is put back.
        /// </summary>
        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(
                    name =>
                    {
                        if (ParentHost.CanRenameCache(this, name))
                        {
                            ParentHost.OnRenameCache(this, name);
                        }
                        else
                        {
                            // Trigger CacheName changed notification event to update the wording on the screen
                            var temp = CacheName;
                            // Set raises a notification only when the value changes, so
                            // reassigning the same name alone would not update the view. The
                            // detour through the empty string forces two notifications.
                            CacheName = "";
                            CacheName = temp;
                        }
                    },
                    name => ParentHost.IsDesignCacheAllowed && !IsReadOnly);
            }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsRenameMode = true;
                },
                    () => ParentHost.IsDesignCacheAllowed && !IsReadOnly);
            }
        }

        private bool _isRenameMode;

        public bool IsRenameMode
        {
            get { return _isRenameMode; }
            // Any assignment, even one that leaves the mode unchanged, also closes the options
            // menu.
            set
            {
                Set(() => IsRenameMode, ref _isRenameMode, value);
                IsOptionsOpen = false;
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(
                    () => ParentHost.OnDuplicateCache(this),
                    () => ParentHost.IsDesignCacheAllowed && !IsReadOnly);
            }
        }

        private bool _isOptionsOpen;

        public bool IsOptionsOpen
        {
            get { return _isOptionsOpen; }
            set { Set(() => IsOptionsOpen, ref _isOptionsOpen, value); }
        }

        private readonly ObservableCollection<StatusItem> _status = new ObservableCollection<StatusItem>();

        public ObservableCollection<StatusItem> Status
        {
            get { return _status; }
        }

        private string _statusMessage;

        public string StatusMessage
        {
            get { return _statusMessage; }
            // HasError is computed from this value, so its change has to be raised here
            // explicitly.
            set
            {
                Set(() => StatusMessage, ref _statusMessage, value);
                RaisePropertyChanged(() => HasError);
            }
        }
    }

    public class StatusItem
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public StatusItem(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }
}
