/*
 * Previews a data source by building a query for an entity, running it off the UI thread and
 * publishing the rows as a DataTable in Data. BuildQueryFromEntity makes a single master query
 * holding one server query, one data source and one column per chosen field. BrowseDataSource sets
 * Title, runs that query on the thread pool and passes the result or the error to a continuation
 * on the UI scheduler. In design mode the constructor fills Title and Data with sample content
 * instead.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.DataSourceBrowser
{
    public class DataSourceBrowserViewModel : ViewModelBase
    {
        private string _title;
        private DataTable _data;
        /// <summary>
        /// Caps the preview at 20 records; the value goes into the server query's RecordLimit.
        /// </summary>
        private const uint RecordLimit = 20;

        public DataSourceBrowserViewModel()
        {
            if (IsInDesignMode)
            {
                Title = "Customer Transactions";
                var table = DataTableHelper.CreateSample();
                table.Columns.Add(new DataColumn() { DataType = typeof(object) });
                table.Columns.Add(new DataColumn() { DataType = typeof(object) });
                table.Columns.Add(new DataColumn() { DataType = typeof(object) });
                table.Columns.Add(new DataColumn() { DataType = typeof(object) });
                for(var i = 0; i < 5; i++)
                {
                    var row = table.NewRow();
                    // Each sample row sets four values, 'Item 0' to 'Item 3'.
                    row.ItemArray = Enumerable.Range(0, 4).Select(e => "Item " + e).ToArray();
                    table.Rows.Add(row);
                }
                Data = table;
            }
        }

        public string Title
        {
            get { return _title; } 
            set { Set(() => Title, ref _title, value); }
        }

        public Task BrowseDataSource(IAtlasController atlas, string connectionName, Entity entity)
        {
            var query = BuildQueryFromEntity(connectionName, entity, RecordLimit, true);
            // Title is set on the calling thread, before the query starts.
            Title = entity.GetLabel();
            // The query runs on the default scheduler, and the continuation runs on
            // atlas.Core.GetUIScheduler(), so ShowResult sets Data on the UI thread.
            // AttachedToParent makes an enclosing task wait for both.
            return Task.Factory.StartNew(() => atlas.RunUnionQuery(query), CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default)
                               .ContinueWith(task =>
                                {
                                    try
                                    {
                                        if (task.Exception == null)
                                        {
                                            var result = task.Result;
                                            ShowResult(result);
                                        }
                                        else
                                        {
                                            // Rethrowing the AggregateException sends it to the
                                            // catch block below, so every failure is shown as an
                                            // error message and the returned task still completes
                                            // normally.
                                            throw task.Exception;
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        atlas.ShowErrorMessage("An error occurred when trying to browse table",ex);
                                    }
                                }, 
                                CancellationToken.None, 
                                TaskContinuationOptions.AttachedToParent, 
                                atlas.Core.GetUIScheduler());
        }

        public static UnionQuery BuildQueryFromEntity(string connectionName, Entity entity, uint? recordLimit, bool isUseAutoReportFields)
        {
            var ret = new UnionQuery();
            try
            {
                var mq1 = new MasterQuery(false);
                var sq = new ServerQuery();
                mq1.ServerQueries.Add(sq);

                // Any existing master queries are cleared first, so the union holds only this one.
                ret.MasterQueries.Clear();
                ret.AddMasterQuery(mq1);

                sq.DataConnection = new DataConnection {Name = connectionName};

                // With isUseAutoReportFields, the fields come from the entity's 'AutoReport'
                // default group and are mapped back by name to entity.Fields. Otherwise every
                // entity field is used.
                var queryFields = !isUseAutoReportFields
                    ? entity.Fields.Values.ToList()
                    : entity.GroupFieldsDefault("AutoReport")
                            .Select(f => f.GetName())
                            .Select(n => entity.Fields[n])
                            .ToList();
                

                var ds = DataSource.Create(entity.DsType, entity.GetName());
                sq.AddDataSource(ds);
                sq.QueryType = QueryType.DataOnly;

                foreach (var field in queryFields)
                {
                    // Each field becomes an output field on the data source, a column in the
                    // master query, and the same column in the union's Columns.
                    var fieldOut = FieldOutputField.Create(null, field.GetName(), field.GetLabel(), ds, field.GetFieldType());
                    ds.OutputFields.Add(fieldOut.Key, fieldOut);

                    var col = Column.CreateFieldColumn(sq, fieldOut);
                    mq1.Columns.Add(col);

                    ret.Columns.Add(col);

                }

                // recordLimit may be null; BrowseDataSource always passes 20.
                sq.RecordLimit = recordLimit;
                return ret;
            }
            catch (Exception e)
            {
                // Any failure is wrapped in a message naming the entity, with the original
                // exception kept as the inner exception.
                throw new Exception($"Error when building the query for {entity.GetName()}", e);
            }
        }

        private void ShowResult(IQueryResult result)
        {
            var data = DataTableHelper.BuildDataTable(result);
            // Data is replaced as a whole, which raises one change notification.
            Data = data;
        }
        
        public DataTable Data
        {
            get { return _data; }
            set { Set(() => Data, ref _data, value); }
        }
    }
}
