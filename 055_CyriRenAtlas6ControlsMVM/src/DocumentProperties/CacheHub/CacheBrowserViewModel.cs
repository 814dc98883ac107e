/*
 * Browses one cache: the constructor reads the cache's query, connection name and usages, and
 * `InitializeAsync` then loads the stored timings and status, counts the rows and fetches a small
 * preview into `Result`. Two commands build on that state. The refresh command re-runs the cache
 * query through the controller and then initializes again. The full-data command replaces the
 * preview with every row. Both use the lazily looked-up entity and are gated by `IsBusy`,
 * `IsError`, `IsDataFullyLoaded` and `CacheCount`. Queries run on the thread pool, and load and
 * command failures are shown through the controller's error message instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.DataSourceBrowser;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub
{
    public class CacheBrowserViewModel : ViewModelBase
    {
        private bool _isBusy;
        /// <summary>
        /// Both commands refuse to run while this is true, which keeps a second load from starting
        /// over one in progress.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        private int? _cacheCount;
        private TimeSpan? _elapsedTime;
        private DateTime? _end;
        private bool _isDataFullyLoaded;
        private DataTable _result;
        private DateTime? _start;
        private string _status;
        private string _error;
        private bool _isError;
        /// <summary>
        /// `CacheUsages` hands out this same instance, so the `Sample` collection initializer adds
        /// into it and `LoadCacheUsages` refills it in place rather than replacing it.
        /// </summary>
        private readonly List<string> _cacheUsages = new List<string>();

        /// <summary>
        /// `callback` and `cacheItem` may both be null, as in `Sample`; then no controller call is
        /// made and only `QueryStructure`, the preview limit and the lazy entity are set up.
        /// </summary>
        public CacheBrowserViewModel(ICacheBrowserCallback callback, CacheItem cacheItem)
        {
            Callback = callback;
            CacheItem = cacheItem;
            QueryStructure = new QueryStructureViewModel();
            PreviewRecordLimit = 5;

            if (CacheItem != null)
            {
                CacheName = CacheItem.CacheName;
                CacheQuery = cacheItem.Query;

                if (CacheQuery != null)
                {
                    // A local cache keeps an empty connection name; otherwise the name comes from
                    // the data connection of the first server query, and `First` throws if there
                    // is none.
                    ConnectionName = CacheQuery.IsLocalCache()
                         ? string.Empty
                         : CacheQuery.GetServerQueries().Select(server => server.DataConnection).First().Name;
                }

                QueryStructure.LoadClientQueryModel(CacheQuery);
                // This calls the controller, so it only runs when a cache item was given.
                LoadCacheUsages();
            }

            // The lookup is deferred until `Value` is first read, after `ConnectionName` and
            // `CacheName` are set; its result, null included, is kept, so later refreshes reuse
            // the same entity.
            CacheEntity = new Lazy<Entity>(() => Atlas.EntityByName(ConnectionName, CacheName));
        }

        public QueryStructureViewModel QueryStructure { get; set; }

        public int? CacheCount
        {
            get { return _cacheCount; }
            set { Set(() => CacheCount, ref _cacheCount, value); }
        }

        public DataTable Result
        {
            get { return _result; }
            set
            {
                Set(() => Result, ref _result, value);
            }
        }

        public string Status
        {
            get { return _status; }
            set { Set(() => Status, ref _status, value); }
        }
        
        public DateTime? Start
        {
            get { return _start; }
            set { Set(() => Start, ref _start, value); }
        }

        public DateTime? End
        {
            get { return _end; }
            set { Set(() => End, ref _end, value); }
        }

        public TimeSpan? ElapsedTime
        {
            get { return _elapsedTime; }
            set { Set(() => ElapsedTime, ref _elapsedTime, value); }
        }

        private string ConnectionName { get; set; }

        public string CacheName { get; set; }

        private IAtlasController Atlas
        {
            // Null when the view model was built without a callback, as `Sample` does.
            get { return Callback == null ? null : Callback.Atlas; }
        }

        private ICacheBrowserCallback Callback { get; set; }

        private CacheItem CacheItem { get; set; }

        private ClientQuery CacheQuery { get; set; }

        /// <summary>
        /// Design-time data built with no callback or cache item, so the constructor skips every
        /// controller call; any failure is rethrown with its full text as the message.
        /// </summary>
        public static CacheBrowserViewModel Sample
        {
            get
            {
                try
                {
                    DataTable table = DataTableHelper.CreateSample();
                    table.Columns.Add(new DataColumn() {DataType = typeof (object)});
                    table.Columns.Add(new DataColumn() {DataType = typeof (object)});
                    table.Columns.Add(new DataColumn() {DataType = typeof (object)});
                    table.Columns.Add(new DataColumn() {DataType = typeof (object)});

                    for (int i = 0; i < 5; i++)
                    {
                        var r = table.NewRow();
                        // Each of the five rows gets the four strings "Item 0" to "Item 3" as its
                        // item array.
                        r.ItemArray = Enumerable.Range(0, 4).Select(x => "Item " + x).ToArray();
                        table.Rows.Add(r);
                    }

                    var result = new CacheBrowserViewModel(null, null)
                                 {
                                     CacheName = "CustTrans_Cache",
                                     CacheUsages =
                                     {
                                         "AtlasReport_1",
                                         "AtlasReport_2"
                                     },
                                     Result = table
                                 };

                    return result;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        /// <summary>
        /// A new command object is built on each read of this property. Passing a null limit to the
        /// query builder asks for every row rather than the preview count.
        /// </summary>
        public RelayCommand GetFullCacheDataCommand
        {
            get
            {
                return new RelayCommand(
                    async () =>
                          {
                              try
                              {
                                  IsBusy = true;
                                  UnionQuery query = DataSourceBrowserViewModel.BuildQueryFromEntity(ConnectionName, CacheEntity.Value, null, false);
                                  await RunAndLoadData(query);
                                  IsDataFullyLoaded = true;
                              }
                              catch (Exception e)
                              {
                                  Atlas.ShowErrorMessage("Failed to load full cache data", e);
                              }
                              finally
                              {
                                  IsBusy = false;
                              }
                          },
                    () =>
                    {
                        // Example: `CacheCount` 120 with a 5-row preview gives 5 < 120, so the
                        // command is enabled; with a 3-row cache the preview already holds 3 ≥ 3
                        // rows and nothing more can be loaded. A null or zero count disables it
                        // too.
                        if (IsError || IsBusy || IsDataFullyLoaded)
                            return false;

                        if (CacheCount == null || CacheCount <= 0)
                            return false;

                        if (Result != null && Result.Rows.Count >= CacheCount)
                            return false;

                        return true;
                    });
            }
        }

        private bool IsDataFullyLoaded
        {
            get { return _isDataFullyLoaded; }
            set { Set(() => IsDataFullyLoaded, ref _isDataFullyLoaded, value); }
        }

        private Lazy<Entity> CacheEntity { get; set; }

        public RelayCommand RefreshCacheCommand
        {
            get
            {
                return new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            IsBusy = true;
                            ResetStatus();

                            // The await hands control back to the caller for 100 ms before the
                            // blocking refresh call, so bindings can show the cleared values
                            // first.
                            await Task.Delay(100);

                            var query = CacheItem.Query;
                            RunQueryResult result = Atlas.RefreshQueries(new RefreshParameter(new []{query }, false, true));

                            // `RaiseException` turns reported errors into an exception, which
                            // lands in the catch and skips re-initialization.
                            if (result.HasErrors)
                                result.RaiseException();
                            
                            // Reloads timings, count and preview from the refreshed cache, using
                            // the entity already held by `CacheEntity`.
                            await InitializeAsync();
                        }
                        catch (Exception e)
                        {
                            Atlas.ShowErrorMessage("Failed to refresh cache", e);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    },
                    () => IsError == false && IsBusy == false);
            }
        }

        /// <summary>
        /// Passed as the row limit for the preview query; the full load passes null instead.
        /// </summary>
        private uint PreviewRecordLimit { get; set; }

        public List<string> CacheUsages
        {
            get { return _cacheUsages; }
        }

        /// <summary>
        /// Yields one entry per query using the cache, titled by its content control, plus a
        /// formula entry when formulas use it. For example, 2 queries and 3 formulas give three
        /// entries ending in "3 formula(s)". The list is built before `Clear`, so a failing usage
        /// lookup leaves the old entries in place.
        /// </summary>
        private void LoadCacheUsages()
        {
            var cacheUsage = Atlas.GetCacheUsage(CacheName);
            List<string> usages = new List<string>();
            usages.AddRange(cacheUsage.Queries.Select(c => c.ContentControlTitle));
            if(cacheUsage.NumFormulas > 0)
                usages.Add(string.Format("{0} formula(s)", cacheUsage.NumFormulas));

            CacheUsages.Clear();
            CacheUsages.AddRange(usages);
        }

        /// <summary>
        /// Order matters here. The status comes first, then `CacheCount`, then the preview, because
        /// the full-data command compares the preview's row count with `CacheCount`. A missing
        /// entity sets `IsError`, which disables both commands.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                LoadCacheStatus();

                var entity = CacheEntity.Value;
                if (entity != null)
                {
                    int total = await GetCacheCountAsync(entity);

                    CacheCount = total;
                    
                    var query = DataSourceBrowserViewModel.BuildQueryFromEntity(ConnectionName, entity, PreviewRecordLimit, false);
                    await RunAndLoadData(query);
                }
                else
                {
                    Error = string.Format("Cache '{0}' does not exist", CacheName);
                    IsError = true;
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Unexpected error while browsing cache", e);
            }
        }

        /// <summary>
        /// Runs the query off the calling thread and replaces `Result` with the converted table. On
        /// failure the error is shown and `Result` keeps its previous value.
        /// </summary>
        private async Task RunAndLoadData(UnionQuery cachePreviewQuery)
        {
            try
            {
                var result = await RunQueryAsync(cachePreviewQuery);
                Result = DataTableHelper.BuildDataTable(result);
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to browse cache data", e);
            }
        }
        
        public string Error
        {
            get { return _error; }
            set { Set(() => Error, ref _error, value); }
        }

        public bool IsError
        {
            get { return _isError; }
            set { Set(() => IsError, ref _isError, value); }
        }

        /// <summary>
        /// Clears only the loaded data and timings; `Error`, `IsError` and `CacheUsages` are left
        /// as they are.
        /// </summary>
        private void ResetStatus()
        {
            IsDataFullyLoaded = false;
            Result = null;
            Start = null;
            End = null;
            ElapsedTime = null;
            Status = null;
            CacheCount = null;
        }

        private Task<IQueryResult> RunQueryAsync(UnionQuery query)
        {
            // Moves the synchronous union query onto the thread pool so the awaiting caller is not
            // blocked.
            return Task.Run(() => Atlas.RunUnionQuery(query));
        }

        private void LoadCacheStatus()
        {
            // The cast throws if the presentation is not a `CachePresentation`; within
            // `InitializeAsync` that is caught and shown.
            var cachePresentation = ((CachePresentation)CacheQuery.Presentation);
            Start = cachePresentation.StartTime;
            End = cachePresentation.EndTime;

            // Lifted nullable arithmetic gives null when either time is missing; a start of
            // 10:00:00 and an end of 10:00:45 give 45 seconds.
            ElapsedTime = End - Start;
            Status = cachePresentation.Status;
        }

        private Task<int> GetCacheCountAsync(Entity entity)
        {
            // A counter query has been implemented to simulate SELECT COUNT(*)
            // There is no support for aggregate expression yet
            // so each field is counted instead, and the largest count is the row count

            ServerQuery serverQuery = new ServerQuery();

            DataSource queryDataSource = DataSource.Create(
                                                      DataSourceType.Entity,
                                                      CacheName,
                                                      string.Empty,
                                                      -1);
            
            // Pairs each field with its type string once, so the filter below compares names
            // without calling `GetFieldType` again.
            var list = entity.Fields.Values.Select(f => new { type = f.GetFieldType(), field = f });

            // These are the field types that take part in the count query, compared against the
            // string returned by GetFieldType. A field of any of them can be counted.
            var supportedTypes = new List<string> { "Int64", "Integer", "Int16", "Real", "String", "VarString", "Enum", "Date", "DateTime", "Time", "Guid" };
            
            // Fields of other types are left out of the count query altogether.
            foreach (var field in list.Where(f => supportedTypes.Contains(f.type)).Select(f => f.field))
            {
                FieldOutputField outputField = FieldOutputField.Create(queryDataSource, field.GetName(), field.GetLabel(), AtlasExtensions.GetFieldType(field));
                outputField.Aggregation = CyriRen.Atlas6.Common.PCL.Aggregation.Count;
                // The output type is forced to Int64 so each count comes back as a whole number for
                // Convert.ToInt32, whatever the source type.
                outputField.Type = "Int64";

                queryDataSource.OutputFields.Add(outputField.Key, outputField);
            }

            // The count query runs against the first service the controller lists, and `First`
            // throws if there are none.
            serverQuery.DataConnection = new DataConnection(Atlas.Services.First().Service);

            serverQuery.AddDataSource(queryDataSource);

            MasterQuery master = new MasterQuery(serverQuery);

            UnionQuery unionQuery = new UnionQuery();
            unionQuery.AddMasterQuery(master);

            // Each count field becomes a column of both the master and the union query so its
            // value is returned. For example, three counted fields returning 120, 118 and 120
            // flatten to those values, and `Max` yields 120.
            foreach (FieldOutputField field in queryDataSource.OutputFields.Values)
            {
                FieldColumn col = Column.CreateFieldColumn(serverQuery, field, 0);
                master.Columns.Add(col);
                unionQuery.Columns.Add(col);
            }

            // Every selected field is counted, and the largest of those counts is taken as the count.
            // A count skips empty (null) values, so it is the row total when at least one field
            // has a value in every row.
            return Task.Run(() => Convert.ToInt32(Atlas.Client.RunUnionQuery(unionQuery, false).AsEnumerable().SelectMany(row => row).Max()));
        }
    }
}
