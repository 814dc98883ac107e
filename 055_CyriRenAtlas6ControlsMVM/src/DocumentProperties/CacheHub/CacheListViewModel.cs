/*
 * Backs the document's cache list. It rebuilds a name-sorted collection of CacheItem rows from the
 * add-in's available caches, reusing rows whose names still exist so their view state survives.
 * Editing, creating and deleting go to delegates supplied by the host. Renames, duplicates and
 * deletes are followed by Update so the rows match the document again. Refreshing all caches runs
 * in two passes, the cache queries first and then the saved queries that depend on them. Most
 * operations catch failures and show an error message instead of letting them escape.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using System.Threading.Tasks;
using System.Windows;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub
{
    /// <summary>
    /// CacheItem rows call the public On... methods and command properties here and pass
    /// themselves, so row actions end up in this class.
    /// </summary>
    public class CacheListViewModel : ViewModelBase, IUpdateListener, ICacheBrowserCallback, IHelpSource
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        public delegate void EditCacheDelegate(ControlEntry refersTo, ClientQuery cacheQuery, bool isNewCache);

        public delegate void NewCacheDelegate(string newCacheName);

        /// <summary>
        /// A nested Update made while a rebuild is running returns at once instead of clearing the
        /// list mid-rebuild.
        /// </summary>
        private bool _isUpdating = false;

        /// <summary>
        /// atlas may be null, as in the design-time sample. Update then does nothing and
        /// IsDesignCacheAllowed is false.
        /// </summary>
        public CacheListViewModel(IAtlasController atlas, EditCacheDelegate editCacheCallback, Action<ClientQuery> deleteCacheCallback, NewCacheDelegate newCacheCallback)
        {
            DeleteCacheCallback = deleteCacheCallback;
            EditCacheCallback = editCacheCallback;
            NewCacheCallback = newCacheCallback;
            Atlas = atlas;
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Properties.Caches);
        }

        public IAtlasController Atlas { get; private set; }

        /// <summary>
        /// Snapshots the current rows, clears the list and refills it from the add-in's available
        /// caches sorted by name. A cache whose name matches an old row reuses that row after
        /// UpdateCache; unmatched names get new rows, and leftover old rows are dropped. Example:
        /// rows A and B with available caches C and B gives B (reused), then C (new), and A
        /// disappears.
        /// </summary>
        public void Update()
        {
            if (Atlas != null)
            {
                if (_isUpdating)
                {
                    return;
                }
                _isUpdating = true;
                try
                {
                    var previousList = CacheList.ToList();
                    CacheList.Clear();
                    CacheList.AddRange(
                        Atlas.AtlasAddIn.GetAvailableCaches()
                            .Select(
                                item =>
                                {
                                    // Names match with case-sensitive equality, so a cache whose
                                    // name changed only in case gets a new row. Removing the match
                                    // means two caches reported with the same name never share a
                                    // row.
                                    var cache = previousList.Find(p => p.CacheName.Equals(item.CacheName));
                                    if (cache != null)
                                    {
                                        previousList.Remove(cache);
                                        cache.UpdateCache(item);
                                    }
                                    else
                                    {
                                        cache = new CacheItem(item, this);
                                    }
                                    return cache;
                                })
                            .OrderBy(item => item.CacheName));
                }
                finally
                {
                    // Reset in finally so an exception from the add-in does not leave the guard
                    // set and block every later Update.
                    _isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Set once by the constructor and invoked directly by the edit, delete and new commands,
        /// which catch a failing callback and show it as an error.
        /// </summary>
        private Action<ClientQuery> DeleteCacheCallback { get; set; }

        private EditCacheDelegate EditCacheCallback { get; set; }

        private NewCacheDelegate NewCacheCallback { get; set; }

        private readonly ObservableCollection<CacheItem> _cacheList = new ObservableCollection<CacheItem>();

        public ObservableCollection<CacheItem> CacheList
        {
            get { return _cacheList; }
        }

        /// <summary>
        /// Opens the host editor on an existing cache with its RefersTo entry and query and
        /// isNewCache false. Can-execute also rejects a null or read-only item.
        /// </summary>
        public RelayCommand<CacheItem> EditCacheCommand
        {
            get
            {
                return new RelayCommand<CacheItem>(
                    cache =>
                    {
                        try
                        {
                            EditCacheCallback(cache.Cache.RefersTo, cache.Cache.CacheQuery, false);
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to edit cache", ex);
                        }
                    },
                    cache => IsDesignCacheAllowed && cache != null && !cache.IsReadOnly);
            }
        }

        /// <summary>
        /// The host callback removes the cache query, then Update rebuilds the rows so the deleted
        /// cache's row disappears.
        /// </summary>
        public RelayCommand<CacheItem> DeleteCacheCommand
        {
            get
            {
                return new RelayCommand<CacheItem>(
                    cache =>
                    {
                        try
                        {
                            DeleteCacheCallback(cache.Cache.CacheQuery);
                            Update();
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to delete cache", ex);
                        }
                    },
                    cache => IsDesignCacheAllowed && cache != null && !cache.IsReadOnly);
            }
        }

        /// <summary>
        /// Passes the current NewCacheTitle, which may be null or empty, to the host. No name check
        /// happens here.
        /// </summary>
        public RelayCommand NewCacheCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            NewCacheCallback(NewCacheTitle);
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to create new cache", ex);
                        }
                    },
                    () => IsDesignCacheAllowed);
            }
        }

        /// <summary>
        /// Turns a report query at a user-picked range into a new cache draft. It opens that draft
        /// in the host editor with no RefersTo entry and isNewCache true. A cancelled pick or a
        /// selection with no report query does nothing.
        /// </summary>
        public RelayCommand GenerateCacheFromQueryCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var range = Atlas.Core.PickRange("Select query");
                            if (range != null)
                            {
                                // Only the first query at the selection whose presentation is a
                                // report is used; all others are ignored.
                                var query = Atlas.AtlasAddIn.GetQueriesAtSelection(range).FirstOrDefault(item => item.Presentation is ReportPresentationBase);
                                if (query != null)
                                {
                                    query = ObjectCopier.Clone(query);
                                    query.ContentControlTitle = NewCacheTitle ?? string.Empty;
                                    query.Presentation = new CachePresentation();
                                    EditCacheCallback(null, query, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to generate cache from query", ex);
                        }
                    },
                    () => IsDesignCacheAllowed);
            }
        }

        /// <summary>
        /// Builds a cache query from the local table behaviour and passes its title through
        /// ValidateCacheName. It stores the returned name with SetCacheName, then opens the editor
        /// for a new cache. It is enabled only when such a behaviour exists.
        /// </summary>
        public RelayCommand GenerateCacheFromTable
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var behavior = Atlas.AtlasAddIn.LocalTableCacheBehaviour;
                            if (behavior != null)
                            {
                                var cacheQuery = behavior.CreateCacheQueryFromLocalTable();
                                if (cacheQuery != null)
                                {
                                    var cacheName = CacheOperationsBase.ValidateCacheName(cacheQuery.ContentControlTitle);
                                    CacheOperationsBase.SetCacheName(cacheQuery, cacheName);
                                    EditCacheCallback(null, cacheQuery, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to generate cache from table", ex);
                        }
                    },
                    () => IsDesignCacheAllowed && Atlas.AtlasAddIn.LocalTableCacheBehaviour != null);
            }
        }

        private string _newCacheTitle;

        public string NewCacheTitle
        {
            get { return _newCacheTitle; }
            set { Set(() => NewCacheTitle, ref _newCacheTitle, value); }
        }

        /// <summary>
        /// Design-time data built without a controller or callbacks. Status is filled by collection
        /// initializers that add to each row's existing read-only collection. The second row's
        /// non-empty StatusMessage makes its HasError true, so the sample shows the error state as
        /// well.
        /// </summary>
        public static CacheListViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new CacheListViewModel(null, null, null, null);

                    // Fake date
                    var start = DateTime.Now;
                    var end = start.AddDays(1d);

                    vm.CacheList.Add(
                        new CacheItem(null, null)
                        {
                            CacheName = "Cache 1",
                            Status =
                            {
                                new StatusItem("Start", start.ToString("g")),
                                new StatusItem("End", end.ToString("g")),
                                new StatusItem("Elapsed", (end - start).ToString("g"))
                            },
                            StatusMessage = "",
                            IsExpanded = true
                        });
                    vm.CacheList.Add(
                        new CacheItem(null, null)
                        {
                            CacheName = "Cache 2",
                            Status =
                            {
                                new StatusItem("Start", start.ToString("G")),
                                new StatusItem("End", end.ToString("g")),
                                new StatusItem("Elapsed", (end - start).ToString("g"))
                            },
                            StatusMessage = "Missing reference =CustGroup",
                            IsExpanded = true
                        });
                    vm.CacheList.Add(
                        new CacheItem(null, null)
                        {
                            CacheName = "Cache 3"
                        });

                    return vm;
                }
                catch (Exception ex)
                {
                    // Rewraps any failure, putting its full ToString text into the message.
                    throw new Exception("Sample exception: " + ex.ToString());
                }
            }
        }

        private CacheItem _selectedCache;

        public CacheItem SelectedCache
        {
            get { return _selectedCache; }
            set { Set(() => SelectedCache, ref _selectedCache, value); }
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            RefreshAll(false);
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to refresh all caches", ex);
                        }
                    });
            }
        }

        public RelayCommand ForceRefreshCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            RefreshAll(true);
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to force refresh all caches", ex);
                        }
                    });
            }
        }

        /// <summary>
        /// False when there is no controller or no state, which covers the design-time sample.
        /// </summary>
        public bool IsDesignCacheAllowed
        {
            get { return Atlas != null && Atlas.State != null && Atlas.State.CanCreateCache; }
        }

        public Visibility DesignCacheVisibility
        {
            get
            {
                if (IsDesignCacheAllowed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes every listed cache query, updates each row's status, then refreshes the saved
        /// queries that depend on those caches. An error in either pass is raised through
        /// RaiseException, so dependents are skipped when the cache pass fails. The calling
        /// commands turn the exception into an error message.
        /// </summary>
        private void RefreshAll(bool isForceRefresh)
        {
            // Without force, queries marked for manual refresh are left out of the graph and so
            // are never refreshed as dependents. Example: saved queries Q1 (manual) and Q2 with
            // force false load only Q2.
            var savedQueries = Atlas.AtlasAddIn.DocumentQueryManager.GetSavedQueries().Where(q => isForceRefresh || !q.IsManualRefresh).ToList();
            var graph = Atlas.AtlasAddIn.CreateQueryDependencyGraph();
            graph.Load(savedQueries);
            var cacheNames = CacheList.Select(c => c.CacheName).ToArray();
            var result = Atlas.RefreshQueries(new RefreshParameter(CacheList.Select(c => c.Query).ToList(), false, isForceRefresh));
            if (result.HasErrors)
            {
                result.RaiseException();
            }
            // Statuses update only after the first pass succeeds; on failure the rows keep their
            // old values.
            foreach (var cache in CacheList)
            {
                cache.RefreshStatus();
            }
            // Dependents are looked up in the graph loaded before the refresh. This pass passes
            // true as the second RefreshParameter argument, where the cache pass passed false.
            var dependents = graph.FindDependents(cacheNames);
            result = Atlas.RefreshQueries(new RefreshParameter(dependents, true, isForceRefresh));
            if (result.HasErrors)
            {
                result.RaiseException();
            }
        }

        /// <summary>
        /// Does nothing unless there is a cache item and at least one entry in Atlas.Services.
        /// </summary>
        public void OnBrowseCache(CacheItem cacheItem)
        {
            try
            {
                var service = Atlas.Services.FirstOrDefault();
                if (cacheItem != null && service != null)
                {
                    var vm = new CacheBrowserViewModel(this, cacheItem);
                    // Initialization is started but not awaited, so the popup opens at once while
                    // it continues.
                    vm.InitializeAsync().ConfigureAwait(false);

                    var dlgParameter = ShowDialogParameter.CreateWindow(vm).SetTitle("CACHE PREVIEW").SetHeight(ShowDialogParameter.Height600);
                    Atlas.View.ShowPopup(dlgParameter);
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to browse cache", ex);
            }
        }

        /// <summary>
        /// Refreshes one cache asynchronously and returns before the refresh completes. Only items
        /// with a query, a union query and a writable cache qualify. Errors inside the refresh are
        /// shown with the cache's name; the outer catch only sees failures while scheduling.
        /// </summary>
        public void OnRefreshCache(CacheItem cacheItem)
        {
            try
            {
                if (cacheItem != null && cacheItem.Query != null &&
                    cacheItem.Query.UnionQuery != null && !cacheItem.IsReadOnly)
                {
                    // This first task only sets the busy flags on the default scheduler; the
                    // refresh itself runs in the continuation.
                    var task = Task.Factory.StartNew(
                        () =>
                        {
                            IsBusy = true;
                            cacheItem.IsRefreshing = true;
                        },
                        System.Threading.CancellationToken.None,
                        TaskCreationOptions.AttachedToParent,
                        TaskScheduler.Default);

                    // The continuation runs on the UI scheduler under a busy cursor and refreshes
                    // only this item's query, with the force argument true.
                    task.ContinueWith(
                        t =>
                        {
                            using (var busyCursor = new BusyCursor())
                            {
                                try
                                {
                                    var result = Atlas.RefreshQueries(new RefreshParameter(new[] { cacheItem.Query }, false, true));
                                    if (result.HasErrors)
                                    {
                                        result.RaiseException();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Atlas.View.ShowErrorMessage(
                                        string.Format("Failed to refresh cache '{0}'", cacheItem.CacheName),
                                        ex);
                                }
                                finally
                                {
                                    // Runs on success and failure alike, so the row never stays
                                    // marked as refreshing and its status reflects the current
                                    // cache record.
                                    cacheItem.IsRefreshing = false;
                                    cacheItem.RefreshStatus();
                                    IsBusy = false;
                                }
                            }
                        },
                        System.Threading.CancellationToken.None,
                        TaskContinuationOptions.AttachedToParent,
                        Atlas.Core.GetUIScheduler());
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to refresh cache", ex);
            }
        }

        /// <summary>
        /// cacheItem must be non-null. Rejects empty names, names equal to the current one ignoring
        /// case, read-only caches and names failing IsValidCacheName. For example, renaming Sales
        /// to SALES is refused, so a case-only rename is not possible.
        /// </summary>
        public bool CanRenameCache(CacheItem cacheItem, string newName)
        {
            return
                !string.IsNullOrEmpty(newName) &&
                !newName.Equals(cacheItem.CacheName, StringComparison.InvariantCultureIgnoreCase) &&
                !cacheItem.IsReadOnly &&
                CacheOperationsBase.IsValidCacheName(newName);
        }

        /// <summary>
        /// Update rebuilds the list afterwards. Rows are matched by name, so a cache reported under
        /// its new name gets a fresh row, and the old row with its expansion state is dropped.
        /// </summary>
        public void OnRenameCache(CacheItem cacheItem, string newName)
        {
            try
            {
                Atlas.RenameCache(cacheItem.Cache.CacheQuery, newName);
                Update();
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to rename cache", ex);
            }
        }

        /// <summary>
        /// A null item is ignored. After duplicating, Update adds a row for the copy if the add-in
        /// lists it.
        /// </summary>
        public void OnDuplicateCache(CacheItem cacheItem)
        {
            try
            {
                if (cacheItem != null)
                {
                    Atlas.DuplicateCache(cacheItem.Cache.CacheQuery);
                    Update();
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to duplicate cache", ex);
            }
        }

        public HelpViewModel Help { get; set; }
    }
}
