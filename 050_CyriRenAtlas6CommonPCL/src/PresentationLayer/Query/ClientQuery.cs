/*
 * Defines ClientQuery and Dataview. ClientQuery is a serializable query that pairs a UnionQuery
 * tree with one presentation (report, pivot, formula, chart, cache or lookup) plus title and
 * refresh settings. Dataview references a project with an optional saved query and condition.
 * ClientQuery instances come only from the static Create methods, each of which sets the matching
 * presentation, while the private constructor seeds the union. Typed accessors such as Report or
 * Chart return the presentation cast to the expected type and throw when it is missing or of
 * another type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    #region Enumeration

    public enum QueryInsertMethod
    {
        Udf,
        Formula
    }

    #endregion

    /// <summary>
    /// The KnownType list lets the serializer read and write each concrete presentation held in the
    /// IPresentation-typed Presentation property.
    /// </summary>
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(ReportPresentationBase))]
    [KnownType(typeof(ReportPresentation))]
    [KnownType(typeof(PivotPresentation))]
    [KnownType(typeof(FormulaPresentation))]
    [KnownType(typeof(LookupPresentation))]
    [KnownType(typeof (CachePresentation))]
    [KnownType(typeof (ChartPresentation))]
    public class ClientQuery : IQuery
    {
        [DataMember]
        List<string> _outputObjects = new List<string>();

        [DataMember]
        private List<Dataview> _contextQueries;

        public static ClientQuery CreateFormula(FormulaType formulaType)
        {
            return new ClientQuery() { Presentation = new FormulaPresentation() { Type = formulaType } };
        }

        public static ClientQuery CreateReport(ReportType reportType)
        {
            return new ClientQuery() { Presentation = new ReportPresentation() { Type = reportType } };
        }

        public static ClientQuery CreatePivot(PivotType pivotType)
        {
            return new ClientQuery() { Presentation = new PivotPresentation() { Type = pivotType } };

        }

        public static ClientQuery CreateChart(SeriesType seriesType)
        {
            return new ClientQuery() { Presentation = new ChartPresentation() { Type = seriesType } };

        }

        public static ClientQuery CreateCache()
        {
            return new ClientQuery() { Presentation = new CachePresentation() };
        }

        public static ClientQuery CreateLookup()
        {
            return new ClientQuery() { Presentation = new LookupPresentation() };
        }

        /// <summary>
        /// Private, so the factories are the only way to build an instance. Every new query starts
        /// with one master query containing one new server query.
        /// </summary>
        private ClientQuery()
        {
            UnionQuery = new UnionQuery();
            var master = new MasterQuery(false);
            var server = new ServerQuery();
            master.AddServerQuery(server);
            UnionQuery.AddMasterQuery(master);
        }

        [DataMember]
        public UnionQuery UnionQuery { get; set; }

        [DataMember]
        public string ContentControlTitle { get; set; }

        public List<Dataview> ContextQueries
        {
            get { return _contextQueries ?? (_contextQueries = new List<Dataview>()); }
            set { _contextQueries = value; }
        }

        [DataMember]
        public IPresentation Presentation { get; set; }

        /// <summary>
        /// Throws NullReferenceException if no presentation has been set.
        /// </summary>
        public System.Type GetPresentationType()
        {
            return Presentation.GetType();
        }

        /// <summary>
        /// Report also succeeds for a PivotPresentation, because that type derives from
        /// ReportPresentationBase.
        /// </summary>
        public ReportPresentationBase Report { get { return GetPresentation<ReportPresentationBase>(); } }
        public FormulaPresentation Formula { get { return GetPresentation<FormulaPresentation>(); } }
        public ChartPresentation Chart { get { return GetPresentation<ChartPresentation>(); } }
        public LookupPresentation Lookup { get { return GetPresentation<LookupPresentation>(); } }
        public CachePresentation Cache { get { return GetPresentation<CachePresentation>(); } }

        /// <summary>
        /// Uses an is test rather than a direct cast, so a wrong type raises an
        /// InvalidCastException naming both the actual and the requested type. A null presentation
        /// is reported separately.
        /// </summary>
        private T GetPresentation<T>() where T : IPresentation
        {
            if (Presentation == null)
            {
                throw new System.NullReferenceException("Query's presentation has not been set");
            }

            if (Presentation is T) return (T)Presentation;

            throw new System.InvalidCastException(string.Format("Failed to cast query's presentation ({0}) to {1}", Presentation.GetType(), typeof(T)));
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public bool IsRefreshOnOpen { get; set; }

        [DataMember]
        public bool IsManualRefresh { get; set; }

        /// <summary>
        /// True when any server query under any master query reports aggregation. A union with no
        /// master or server queries gives false.
        /// </summary>
        public bool HasAggregation()
        {
            return
                UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries).Any(server => server.HasAggregation());
        }

        [DataMember]
        public MetaData MetaData { get; set; }
    }


    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class Dataview
    {
        [DataMember]
        private string _id;

        /// <summary>
        /// Id defaults to the project's name; with a null project, both Project and Id stay null.
        /// </summary>
        public Dataview(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            Project = project;
            if (project != null)
            {
                Id = project.Name;
            }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public AtlasSavedQuery QueryInfo { get; set; }

        [DataMember]
        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project Project { get; set; }

        [DataMember]
        public string Condition { get; set; }
    }
}
