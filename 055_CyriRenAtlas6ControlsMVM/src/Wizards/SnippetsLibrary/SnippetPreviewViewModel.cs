/*
 * Previews a snippet, an upload query or a batch task in the snippets library wizard. Each of the
 * three Load methods clears the title and sets the snippet type and title. It then loads metadata
 * into the single shared MetaDataViewModel and the structure into QueryStructureViewModel. Next it
 * moves to the second tab when the first would show nothing, and finally raises a change
 * notification for every property. The static Sample properties build in-memory objects and load
 * them through those same methods. BrowseExternalCommand opens the metadata's external link only
 * when it parses as an absolute http or https address.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetPreviewViewModel : ViewModelBase
    {
        private string _title;
        private SnippetPresentationType _snippetType;
        private SnippetNode _snippet;        
        /// <summary>
        /// Not reset by the Load methods: they only move it from 0 to 1, so a tab chosen earlier
        /// stays selected across loads.
        /// </summary>
        private int _activeTabIndex;
        /// <summary>
        /// One instance for the object's lifetime; loads call Load on it instead of replacing it,
        /// so anything bound to MetaData keeps the same object.
        /// </summary>
        private readonly MetaDataViewModel _metaData = new MetaDataViewModel();

        public SnippetPreviewViewModel(IAtlasController atlas)
        {
            this.Atlas = atlas;
            // Every Load method calls into QueryStructure, so it must be non-null before any load.
            this.QueryStructure = new QueryStructureViewModel();
        }

        public IAtlasController Atlas { get; set; }

        public SnippetNode Snippet
        {
            get { return this._snippet; }
            set { this.Set(() => this.Snippet, ref this._snippet, value); }
        }

        /// <summary>
        /// Computed from the inner snippet's LastFileName without its folder and extension, e.g. a
        /// last file name ending in Sales.xml gives "Sales"; empty when the node, its snippet or
        /// the name is missing. It has no notification of its own and is refreshed by the
        /// all-properties notification in the Load methods.
        /// </summary>
        public string FileTitle
        {
            get
            {
                if (this.Snippet != null && this.Snippet.Snippet != null && !string.IsNullOrEmpty(this.Snippet.Snippet.LastFileName))
                {
                    return System.IO.Path.GetFileNameWithoutExtension(this.Snippet.Snippet.LastFileName);
                }
	            return string.Empty;
            }
        }

        public static SnippetPreviewViewModel Sample
        {
            get
            {
                // The query added below becomes the first query, which is the only one LoadSnippet
                // inspects.
                var snippet = SnippetNode.CreateSample("My Snippet", SnippetPresentationType.ReportSummary);
                var query = CreateSampleQuery();

                snippet.Snippet.Queries.Add(query);

                var model = new SnippetPreviewViewModel(null);
                model.LoadSnippet(snippet);
                return model;
            }
        }

        public static SnippetPreviewViewModel SampleUpload
        {
            get
            {
                // Any failure while building the sample is rethrown as a new Exception whose
                // message carries the original exception's full text.
                try
                {
                var uploadQuery = new UploadQuery();
                uploadQuery.QueryType = CyriRen.Atlas6.Common.PCL.QueryType.UploadSummary;

                IServerQuery custQuery = new ServerQuery().SetConnection("localhost");
                var custTransDataSource = DataSource.Create(CyriRen.Atlas6.Common.PCL.DataSourceType.Table, "CustTrans");
                custTransDataSource
                    .AddField(custTransDataSource.CreateField("AccountNum", "Customer account", typeof(string)))
                    .AddField(custTransDataSource.CreateField("TransDate", "Transaction date", typeof(DateTime)))
                    .AddField(custTransDataSource.CreateField("AmountMST", "Amount", typeof(decimal)))
                    ;
                custQuery.AddDataSource(custTransDataSource);
                var template = new UploadTemplate(custQuery);
                // Each output field of CustTrans becomes an upload column whose value is "=" plus
                // the field name, e.g. AccountNum gives "=AccountNum".
                foreach (var column in custTransDataSource.OutputFields.Values)
                {
                    var uploadcolumn = new UploadColumn(column, 0);
                    uploadcolumn.UploadValue = "=" + column.Name;
                    template.Columns.Add(uploadcolumn);
                }
                uploadQuery.UploadTemplates.Add(template);

                var model = new SnippetPreviewViewModel(null);
                model.LoadUploadQuery(uploadQuery);
                return model;
                }   
                catch (Exception ex)
                {
                    throw new Exception("Sample error: " + ex);
                }
            }
        }

        public static SnippetPreviewViewModel SampleBatch
        {
            get
            {
                var batchTask = SnippetPreviewViewModel.CreateSampleBatchTask();
                var model = new SnippetPreviewViewModel(null);
                model.LoadBatchTask(batchTask);
                return model;
            }
        }

        /// <summary>
        /// Builds a batch task with four statements through a collection initializer; also used by
        /// SampleBatch.
        /// </summary>
        public static BatchTask CreateSampleBatchTask()
        {
            return new BatchTask
            {
                Title = "Sample batch",
                Statements =
                {
                    new RefreshStatement(),
                    new RefreshStatement { ControlName = "$C$1" },
                    new SetTextStatement { ControlName = "Upload Status", Text = "Success" },
                    new ShowMessageStatement { Message = "Prompts the user" },
                }
            };
        }

        /// <summary>
        /// Builds a report query with one master query inside a union query and two server queries.
        /// The first joins CustTrans to CustTable, the second reads Currency. Each field then
        /// becomes a column, and the two queries are related on CurrencyCode.
        /// </summary>
        private static ClientQuery CreateSampleQuery()
        {
            var query = ClientQuery.CreateReport(ReportType.ReportSummary);
            var report = query.Report as ReportPresentation;

            var client = new MasterQuery(false);
            var unionQuery = new UnionQuery();
            unionQuery.MasterQueries.Add(client);
            query.UnionQuery = unionQuery;

            query.MetaData = new MetaData
            {
                Instructions = "Here's some information on how to use this snippet." +
                "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut  ",
                ExternalLink = "http://google.com",
            };

            var custQuery = new ServerQuery();
              custQuery.SetConnection("AX2012");
            var custTransDataSource = DataSource.Create(CyriRen.Atlas6.Common.PCL.DataSourceType.Table, "CustTrans");
            // CustTable is joined on AccountNum to CustTrans, registered as CustTrans's child
            // under its own Key, and also added to the server query itself.
            var custTableDataSource = DataSource.CreateByFieldJoin(DataSourceType.Table, "CustTable", "AccountNum", custTransDataSource, "AccountNum");
            custTransDataSource.ChildDataSources.Add(custTableDataSource.Key, custTableDataSource);
            custQuery.AddDataSource(custTransDataSource);
            custQuery.AddDataSource(custTableDataSource);
            
            var crmQuery = new ServerQuery();
            crmQuery.SetConnection("CRM2012");
            var currencyDataSource = DataSource.Create(CyriRen.Atlas6.Common.PCL.DataSourceType.Table, "Currency");
            crmQuery.AddDataSource(currencyDataSource);

            client.AddServerQuery(custQuery);
            client.AddServerQuery(crmQuery);

            // Fields are added here, after the data sources are attached to their server queries;
            // the column loop below reads serverQuery.Fields, so it must run after these calls.
            custTransDataSource
                .AddField(custTransDataSource.CreateField("AccountNum", "Customer Account", typeof(string)))
                .AddField(custTransDataSource.CreateField("CurrencyCode", "Currency", typeof(string)))
                .AddField(custTransDataSource.CreateField("TransDate", "Transaction date", typeof(DateTime)))
                .AddField(custTransDataSource.CreateField("AmountMST", "Amount", typeof(decimal)).Aggregate(Aggregation.Sum))
                ;

            custTableDataSource
                .AddField(custTableDataSource.CreateField("AccountNum", "Customer Account", typeof(string)))
                .AddField(custTableDataSource.CreateField("Name", "Name", typeof(long)))
                .AddField(custTableDataSource.CreateField("CustGroup", "Customer group", typeof(string)))
                ;

            currencyDataSource
                .AddField(currencyDataSource.CreateField("CurrencyCode", "Currency", typeof(string)))
                .AddField(currencyDataSource.CreateField("Symbol", "Symbol", typeof(string)))
                ;

            custTransDataSource.AddFilter("AccountNum", "Customer account", "1001..9999");
            custTableDataSource.AddFilter("CustGroup", "Customer group", "10..40");
            currencyDataSource.AddFilter("CurrencyCode", "Currency", "=CurrencyCode");

            foreach (var serverQuery in client.ServerQueries)
            {
                // The index restarts at 0 for each server query, so visibility below alternates
                // within each query separately.
                for (int i = 0; i < serverQuery.Fields.Count; i++)
                {
                    var field = serverQuery.Fields[i];
                    var column = Column.CreateFieldColumn(serverQuery, field);
                    var reportColumn = ReportColumn.CreateReportColumn(column);
                    client.Columns.Add(column);
                    unionQuery.Columns.Add(column);
                    report.OutputColumns.Add(reportColumn);

                    // The type is compared as the string "DateTime"; matching fields are rounded
                    // to whole days.
                    if (column.Field.Type == "DateTime")
                    {
                        column.Field.DataRounding = DataRoundingType.Day;
                    }

                    // Even positions are shown and odd ones hidden: positions 0 and 2 visible, 1
                    // and 3 not.
                    reportColumn.IsVisible = i % 2 == 0;
                }
            }
            // Indexes follow the AddServerQuery order above: 0 is the customer query and 1 is the
            // currency query, joined where CurrencyCode equals CurrencyCode.
            client.ServerQueryRelations.Add(new ServerQueryRelation { 
                PrimaryServerQueryIndex = 0, 
                SecondaryServerQueryIndex = 1,
                PrimaryKeyRelation = { custTransDataSource.GetField("CurrencyCode") },
                ForeignKeyRelation = { currencyDataSource.GetField("CurrencyCode") }
            });

            return query;
        }

        public string Title
        {
            get { return this._title; }
            set { this.Set(() => this.Title, ref this._title, value); }
        }

        /// <summary>
        /// Only the first query of the snippet is used, tried in turn as a client query, an upload
        /// query and a batch task. If it is none of these, metadata and structure keep their
        /// previous content. A null snippet only clears the title and leaves Snippet unchanged.
        /// </summary>
        public void LoadSnippet(SnippetNode snippet)
        {
            this.Title = string.Empty;
            if (snippet != null)
            {
                this.Snippet = snippet;
                var query = snippet.Snippet.Queries.FirstOrDefault() as ClientQuery;
                var uploadQuery = snippet.Snippet.Queries.FirstOrDefault() as UploadQuery;
                var batch = snippet.Snippet.Queries.FirstOrDefault() as BatchTask;

                this.SnippetType = snippet.SnippetType;
                this.Title = snippet.Title;

                if (query != null)
                {
                    this.MetaData.Load(query.MetaData ?? new MetaData());
                    this.QueryStructure.LoadClientQueryModel(query);
                }
                else if (uploadQuery != null)
                {
                    this.MetaData.Load(uploadQuery.MetaData ?? new MetaData());
                    this.QueryStructure.LoadUploadQuery(uploadQuery);
                }
                else if (batch != null)
                {
                    this.MetaData.Load(batch.MetaData ?? new MetaData());
                    this.QueryStructure.LoadBatchTask(batch);
                }

                // When the first tab would be empty (no external link and no instructions), the
                // preview opens on the second tab instead.
                if (this.ActiveTabIndex == 0 && !this.HasExternalLink && string.IsNullOrEmpty(this.MetaData.Instructions))
                {
                    this.ActiveTabIndex = 1;
                }

                // An empty property name notifies all properties, which is how computed values
                // such as FileTitle and HasExternalLink are refreshed.
                this.RaisePropertyChanged(string.Empty);

            }
        }

        /// <summary>
        /// Clears Snippet first, so FileTitle becomes empty; the snippet type is derived from the
        /// upload query instead of a snippet node.
        /// </summary>
        public void LoadUploadQuery(UploadQuery uploadQuery)
        {
            this.Title = string.Empty;
            this.Snippet = null;
            if (uploadQuery != null)
            {
                this.SnippetType = SnippetNode.GetUploadSnippetType(uploadQuery);
                this.Title = uploadQuery.Title;

                    this.MetaData.Load(uploadQuery.MetaData ?? new MetaData());
                    this.QueryStructure.LoadUploadQuery(uploadQuery);
            
                if (this.ActiveTabIndex == 0 && !this.HasExternalLink && string.IsNullOrEmpty(this.MetaData.Instructions))
                {
                    this.ActiveTabIndex = 1;
                }

                this.RaisePropertyChanged(string.Empty);


            }
        }

        /// <summary>
        /// Same steps as LoadUploadQuery, but the snippet type is always BatchTask.
        /// </summary>
        public void LoadBatchTask(BatchTask batchTask)
        {
            this.Title = string.Empty;
            this.Snippet = null;
            if (batchTask != null)
            {
                this.Title = batchTask.Title;
                this.SnippetType = SnippetPresentationType.BatchTask;

                   this.MetaData.Load(batchTask.MetaData ?? new MetaData());
                   this.QueryStructure.LoadBatchTask(batchTask);

                if (this.ActiveTabIndex == 0 && !this.HasExternalLink && string.IsNullOrEmpty(this.MetaData.Instructions))
                {
                    this.ActiveTabIndex = 1;
                }

                this.RaisePropertyChanged(string.Empty);
        
            }
        }

        public SnippetPresentationType SnippetType
        {
            get { return this._snippetType; }
            set { this.Set(() => this.SnippetType, ref this._snippetType, value); }
        }

        /// <summary>
        /// Neither command is assigned in this class; both stay null until set from outside.
        /// </summary>
        public RelayCommand NextCommand { get; set; }

        public RelayCommand PreviousCommand { get; set; }

        /// <summary>
        /// A new command is created on every read; it can execute only while HasExternalLink is
        /// true. A non-web link raises an ArgumentException that the catch turns into an error
        /// message, as does any failure from Process.Start.
        /// </summary>
        public RelayCommand BrowseExternalCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Uri link;
                        if (!TryGetWebLink(this.MetaData.ExternalLink, out link))
                        {
                            throw new ArgumentException("The link is not a web address: " + this.MetaData.ExternalLink);
                        }
                        Process.Start(link.AbsoluteUri);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to browse external link", ex);
                    }
                }, () => this.HasExternalLink);
            }
        }

        /// <summary>
        /// True only for an absolute URI whose scheme is http or https; a relative path or an ftp
        /// scheme gives false.
        /// </summary>
        private static bool TryGetWebLink(string link, out Uri uri)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public int ActiveTabIndex
        {
            get { return this._activeTabIndex; }
            set { this.Set(() => this.ActiveTabIndex, ref this._activeTabIndex, value); }
        }


        /// <summary>
        /// Checks only that the link is non-empty, not that it is a web address; TryGetWebLink does
        /// that check when the command runs.
        /// </summary>
        public bool HasExternalLink
        {
            get
            {
                return !string.IsNullOrEmpty(this.MetaData.ExternalLink);
            }
        }

        public MetaDataViewModel MetaData { get { return this._metaData; } }

        public QueryStructureViewModel QueryStructure { get; set; }
    }

    public static class QueryExtensions
    {
        /// <summary>
        /// Sets the aggregation on the same field and returns it, so it can be chained inside
        /// AddField.
        /// </summary>
        public static FieldOutputField Aggregate(this FieldOutputField field, Aggregation agg)
        {
            field.Aggregation = agg;
            return field;
        }

        /// <summary>
        /// Returns the first output field whose name matches exactly (case-sensitive), or null when
        /// none does.
        /// </summary>
        public static FieldOutputField GetField(this DataSource ds, string name)
        {
            return ds.OutputFields.Values.FirstOrDefault(f => f.Name.Equals(name));
        }
    }
}
