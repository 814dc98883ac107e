/*
 * Assembles the tabbed editor for a query's properties: a properties list with the general refresh
 * and limit editor plus any extra editors, a metadata editor and a query structure model. The
 * static factories build the structure and metadata models from a single query or from a client
 * query's first query. The private constructor then decides which editors appear and which tab
 * opens first. QueryPropertiesEditorViewModel derives which refresh and limit options are editable
 * from the controller's state, and NewReportPropertiesViewModel wraps report properties. A
 * design-time Samples indexer builds instances from an option string.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using HostAppType = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.HostAppType;

namespace CyriRen.Atlas6.Controls.MVM.QueryPropertiesEditor
{
    public class QueryPropertiesEditorContainerViewModel : ViewModelBase
    {
        private int _ActiveTabIndex = 0;
        public ObservableCollection<IQueryPropertiesEditorView> Properties { get; } = new ObservableCollection<IQueryPropertiesEditorView>();

        /// <summary>
        /// Private, so instances come from CreateForQuery or CreateForClientQuery, which build the
        /// structure and metadata models first.
        /// </summary>
        private QueryPropertiesEditorContainerViewModel(IAtlasController atlas, NewQuery query, QueryStructureViewModel queryStructure, MetaDataEditorViewModel metadataEditor, IList<IQueryProperties> additionalProperties)
        {
            QueryProperties queryProperties = query.Properties;
            Atlas = atlas;
            QueryStructure = queryStructure;
            MetaDataEditor = metadataEditor;
            QueryPropertiesEditorViewModel queryPropertiesEditor = new QueryPropertiesEditorViewModel(atlas, queryProperties, query.IsFormula);
            // The general editor is left out when none of its options can be edited, for example a
            // formula query whose controller supports neither manual refresh nor refresh on open.
            if (queryPropertiesEditor.HasEditableOptions)
            {
                Properties.Add(queryPropertiesEditor);
            }
            foreach (var item in additionalProperties)
            {
                // Any extra properties object that is not NewReportProperties makes
                // CreatePropertiesEditor throw, so construction fails.
                Properties.Add(CreatePropertiesEditor(atlas, item));
            }

            // Opens the first visible tab: 0 when Properties has any editor, else 1 when a
            // metadata editor exists, else 2. With an empty Properties list and a metadata editor
            // present, the index is 1.
            ActiveTabIndex = PropertiesTabVisibility == Visibility.Visible ? 0 :(MetaDataTabVisibility == Visibility.Visible) ? 1 : 2;
        }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }
        public QueryStructureViewModel QueryStructure { get; set; }

        /// <summary>
        /// Collapsed when neither the general editor nor any extra editor was added.
        /// </summary>
        public Visibility PropertiesTabVisibility
        {
            get
            {
                if (!Properties.Any())
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public int ActiveTabIndex
        {
            get { return _ActiveTabIndex; }
            set { Set(() => ActiveTabIndex, ref _ActiveTabIndex, value); }
        }

        /// <summary>
        /// Collapsed when CreateMetadataEditor returned null for a formula query.
        /// </summary>
        public Visibility MetaDataTabVisibility
        {
            get
            {
                if (MetaDataEditor == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private IAtlasController Atlas { get; set; }
        public string DesignTimeStatus { get; set; }

        public static Samples Sample { get { return new Samples(); } }
        public class Samples
        {
            /// <summary>
            /// Design-time builder driven by an option string split on underscores, such as
            /// "Manual(on)_Limit". Each option that is named enables its editor flag. The matching
            /// property is set to true only when the option carries "(on)", so "Limit" enables the
            /// limit control with IsLimitRecord false.
            /// </summary>
            public QueryPropertiesEditorContainerViewModel this[string options]
            {
                get
                {
                    var opts = options.Split('_').ToList();

                    QueryProperties properties = QueryProperties.Sample;
                    NewQuery query = new NewQuery();
                    query.Properties = properties;
                    // Created without a controller, so all three editor options start enabled and
                    // the general editor is always present, which the First call below relies on.
                    var result = QueryPropertiesEditorContainerViewModel.CreateForQuery(null, query, new List<IQueryProperties>());
                    result.DesignTimeStatus = "Designer options: Manual(true/false)_DocumentOpen_Limit";

                    var propertiesQueryEditor = result.Properties.OfType<QueryPropertiesEditorViewModel>().First();

                    foreach (var option in opts)
                    {
                        // Regex.Match searches anywhere in the option, and the optional "on" group
                        // succeeds only when "(on)" follows the keyword.
                        var limit = Regex.Match(option, @"Limit(?<on>\(on\))?");
                        if (limit.Success)
                        {
                            propertiesQueryEditor.IsRecordLimitEnabled = true;
                            properties.IsLimitRecord = limit.Groups["on"].Success;
                        }

                        var manual = Regex.Match(option, @"Manual(?<on>\(on\))?");
                        if (manual.Success)
                        {
                            propertiesQueryEditor.IsManualRefreshEnabled = true;
                            properties.IsManualRefresh = manual.Groups["on"].Success;
                        }

                        var docOpen = Regex.Match(option, @"DocumentOpen(?<on>\(on\))?");
                        if (docOpen.Success)
                        {
                            propertiesQueryEditor.IsRefreshOnDocumentOpenEnabled = true;
                            properties.IsRefreshOnDocumentOpen = docOpen.Groups["on"].Success;
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Builds the structure model from the query itself, then the metadata editor, and passes
        /// the given extra properties through unchanged.
        /// </summary>
        public static QueryPropertiesEditorContainerViewModel CreateForQuery(
            IAtlasController atlas,
            NewQuery query,
            IList<IQueryProperties> additionalProperties)
        {
            QueryStructureViewModel structure = new QueryStructureViewModel();
            structure.LoadQueryViewModel(query);

            MetaDataEditorViewModel metadata = CreateMetadataEditor(atlas, query);

            return new QueryPropertiesEditorContainerViewModel(atlas, query, structure, metadata, additionalProperties);
        }

        /// <summary>
        /// Expects at least one query in the client query. The first query supplies the general
        /// properties and metadata, while the structure is loaded from the whole client query and
        /// the extra editors come from its GetProperties.
        /// </summary>
        public static QueryPropertiesEditorContainerViewModel CreateForClientQuery(
            IAtlasController atlas,
            NewClientQuery clientQuery)
        {
            NewQuery query = clientQuery.Queries.First();

            QueryStructureViewModel queryStructure = new QueryStructureViewModel();
            queryStructure.LoadClientQueryViewModel(clientQuery);

            MetaDataEditorViewModel metadata = CreateMetadataEditor(atlas, query);
            IQueryProperties[] additionalProperties = clientQuery.GetProperties().ToArray();
            return new QueryPropertiesEditorContainerViewModel(atlas, query, queryStructure, metadata, additionalProperties);
        }

        /// <summary>
        /// Returns null for a formula query when the controller does not support formula metadata
        /// options, which hides the metadata tab. The controller is read only for formula queries,
        /// so a null controller works for other queries.
        /// </summary>
        private static MetaDataEditorViewModel CreateMetadataEditor(IAtlasController atlas, NewQuery query)
        {
            if (query.IsFormula && !(atlas.State.IsFormulaMetadataOptionsSupported))
            {
                return null;
            }
            return new MetaDataEditorViewModel(atlas, query.Properties.MetaData);
        }

        /// <summary>
        /// Only report properties have an editor; any other type raises an exception.
        /// </summary>
        static private IQueryPropertiesEditorView CreatePropertiesEditor(IAtlasController Atlas, IQueryProperties properties)
        {
            if (properties is NewReportProperties)
            {
                return new NewReportPropertiesViewModel((NewReportProperties)properties, Atlas);
            }
            else
                throw new System.Exception("Unsupported query properties");
        }

    }

    public class QueryPropertiesEditorViewModel : IQueryPropertiesEditorView
    {
        /// <summary>
        /// Without a controller, as in the samples, every option is enabled. A formula query takes
        /// its refresh options from the controller's state and never offers a record limit. Other
        /// queries enable all three options.
        /// </summary>
        public QueryPropertiesEditorViewModel(IAtlasController atlas, QueryProperties properties, bool isFormula)
        {
            Properties = properties;
            IsManualRefreshEnabled = true;
            if (atlas != null)
            {
                if (isFormula)
                {
                    IsManualRefreshEnabled = atlas.State.IsFormulaManualRefreshOptionsSupported;
                    IsRefreshOnDocumentOpenEnabled = atlas.State.IsFormulaRefreshOnDocumentOpenOptionsSupported;

                    IsRecordLimitEnabled = false;
                }
                else
                {
                    IsRefreshOnDocumentOpenEnabled = true;
                    IsRecordLimitEnabled = true;
                }
            }
            else
            {
                IsManualRefreshEnabled = true;
                IsRefreshOnDocumentOpenEnabled = true;
                IsRecordLimitEnabled = true;
            }
        }

        public QueryProperties Properties { get;  }

        IQueryProperties IQueryPropertiesEditorView.Properties
        {
            get { return Properties; }
        }

        public bool HasEditableRefreshOptions { get { return IsManualRefreshEnabled || IsRefreshOnDocumentOpenEnabled; } }
        /// <summary>
        /// Read by the container to decide whether this editor is shown at all.
        /// </summary>
        public bool HasEditableOptions { get { return HasEditableRefreshOptions || IsRecordLimitEnabled;} }


        public bool IsRefreshOnDocumentOpenEnabled { get; set; }
        public bool IsManualRefreshEnabled { get; set; }
        public bool IsRecordLimitEnabled { get; set; }

        public static QueryPropertiesEditorViewModel Sample { get { return new QueryPropertiesEditorViewModel(null, QueryProperties.Sample, true); } }        
    }

    public class NewReportPropertiesViewModel : IQueryPropertiesEditorView
    {
        public NewReportPropertiesViewModel(NewReportProperties properties, IAtlasController atlas)
        {
            Properties = properties;
            Atlas = atlas;
        }

        public NewReportProperties Properties { get; }
        private IAtlasController Atlas { get; }

        IQueryProperties IQueryPropertiesEditorView.Properties
        {
            get { return Properties; }
        }

        public static NewReportPropertiesViewModel Sample
        {
            get { return new NewReportPropertiesViewModel(NewReportProperties.Sample, null); }
        }

        /// <summary>
        /// Shown when there is no add-in or when the host application is Word, and collapsed for
        /// any other host.
        /// </summary>
        public Visibility IsRowInsertVisibility
        {
            get
            {
                if (Atlas?.AtlasAddIn!=null)
                {
                    if (Atlas.AtlasAddIn.HostApplicationType != HostAppType.Word)
                        return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

    }
}
