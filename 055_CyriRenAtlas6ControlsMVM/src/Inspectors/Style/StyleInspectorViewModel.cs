/*
 * Drives the style tab for a query. It records the query's presentation type, offers the types the
 * user may switch to, and creates the style inspector that matches the current type. Setting Type
 * switches the query itself before building a new inspector. SetType only records the type and
 * builds the inspector, which is what LoadQuery uses for a freshly loaded query. CanChangeStyle
 * and HasStyleInspector are recomputed each time an inspector is created.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class StyleInspectorViewModel : ViewModelBase,  IInspectorTabValidation
    {
        private QueryPresentationType _type;
        private bool _canChangeStyle;
        private bool _hasStyleInspector;
        private IQueryStyleInspector _style;

        public StyleInspectorViewModel(IInspectorEditField inspector, IAtlasController atlas)
        {
            Inspector = inspector;
            Atlas = atlas;
            Validation = new InspectorValidation(InnerValidate);
        }

        public string Title => AtlasLabel.Instance.Style;

        /// <summary>
        /// Any exception from the checks yields an empty list, so a failing check shows up as no
        /// issues.
        /// </summary>
        private List<string> InnerValidate()
        {
            try
            {
                return NewQueryValidation.CheckStyleIssues(Query, Atlas);
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        public InspectorValidation Validation { get; }

        public IAtlasController Atlas { set; get; }

        public NewClientQuery Query { set; get; }

        /// <summary>
        /// Uses SetType, so loading never calls SwitchType on the query. The switchable list is
        /// rebuilt on each load, and with no controller every type is kept.
        /// </summary>
        public void LoadQuery(NewClientQuery query)
        {
            Query = query;
            SetType(query.Type);
            SwitchableTypes = new List<QueryPresentationType>()
            {
                QueryPresentationType.ReportList,
                QueryPresentationType.ReportSummary,
                QueryPresentationType.ReportMatrix,

                QueryPresentationType.ChartBar,
                QueryPresentationType.ChartLine,
                QueryPresentationType.ChartArea,
                QueryPresentationType.ChartPie,
                QueryPresentationType.ChartScatter,
            };

            // Drops the five chart types when the controller reports that the style inspector does
            // not support charts.
            if (Atlas != null && !Atlas.State.IsStyleInspectorChartsSupported)
            {
                SwitchableTypes.RemoveRange
                (new[] {
                    QueryPresentationType.ChartBar,
                    QueryPresentationType.ChartLine,
                    QueryPresentationType.ChartArea,
                    QueryPresentationType.ChartPie,
                    QueryPresentationType.ChartScatter
                });
            }
        }
        public List<QueryPresentationType> SwitchableTypes { get; set; }

        public QueryPresentationType Type
        {
            get
            {
                return _type;
            }
            set
            {
                // The code below runs even when the value is unchanged. With a query set, the
                // query is switched and a new inspector is created; with no query, only the value
                // is stored, which the samples rely on.
                Set(() => Type, ref _type, value);

                if (Query != null)
                {
                    Query.SwitchType(value);
                    CreateStyleInspector(value);
                }
            }
        }


        public bool CanChangeStyle
        {
            get { return _canChangeStyle; }
            set { Set(() => CanChangeStyle, ref _canChangeStyle, value); }
        }


        private void CreateStyleInspector(QueryPresentationType value)
        {
            // Both flags are cleared first, so a type that creates nothing leaves them false. With
            // no query, the method returns before touching Style.
            CanChangeStyle = false;
            HasStyleInspector = false;

            if (Query == null) return;
            
            switch (value)
            {
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportSummary:
                    Style = new ReportStyleInspectorViewModel(Atlas, Inspector, Query);
                    CanChangeStyle = true;
                    HasStyleInspector = true;
                    break;

                case QueryPresentationType.ChartBar:
                case QueryPresentationType.ChartLine:
                case QueryPresentationType.ChartArea:
                case QueryPresentationType.ChartPie:
                case QueryPresentationType.ChartScatter:
                    Style = new ChartStyleInspectorViewModel(Atlas, Inspector, Query);
                    CanChangeStyle = true;
                    HasStyleInspector = true;
                    break;

                case QueryPresentationType.Balance:
                case QueryPresentationType.Table:
                    // Balance always gets the single-cell inspector. Table gets it only when the
                    // controller state is Excel; otherwise Style keeps its previous value and both
                    // flags stay false.
                    if (value == QueryPresentationType.Balance ||
                        Atlas.State.IsExcel)
                    {
                        Style = new SingleCellStyleInspectorViewModel(Atlas, Query);
                        CanChangeStyle = false;
                        HasStyleInspector = true;
                    }
                    break;

                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportPivotTable:
                    Style = new MatrixStyleInspectorViewModel(Inspector, Atlas, Query);
                    CanChangeStyle = true;
                    HasStyleInspector = true;
                    break;

                case QueryPresentationType.Lookup:
                    Style = new LookupStyleInspectorViewModel(Inspector, Atlas, Query);
                    CanChangeStyle = false;
                    HasStyleInspector = true;
                    break;

                // Cache and any type not listed clear Style.
                case QueryPresentationType.Cache:
                default:
                    Style = null;
                    break;
            }
        }

        public IInspectorEditField Inspector { set; get; }

        public bool HasStyleInspector
        {
            get { return _hasStyleInspector; }
            set { Set(() => HasStyleInspector, ref _hasStyleInspector, value); }
        }

        public void SetType(QueryPresentationType value)
        {
            Set(() => Type, ref _type, value);
            CreateStyleInspector(value);
        }

        public IQueryStyleInspector Style
        {
            get { return _style; }
            set {  Set(() => Style, ref _style, value); }
        }

        /// <summary>
        /// Design-time sample. With no query, the Type setter only stores the value, so Style is
        /// assigned directly from the report sample.
        /// </summary>
        public static StyleInspectorViewModel SampleReport
        {
            get
            {
                return new StyleInspectorViewModel(null, null)
                {
                    CanChangeStyle = true,
                    Type = QueryPresentationType.ReportSummary,
                    Style = ReportStyleInspectorViewModel.Sample.Inspector
                };
            }
        }

        /// <summary>
        /// The chart sample works the same way, building a chart inspector with no controller,
        /// callback or query.
        /// </summary>
        public static StyleInspectorViewModel SampleChart
        {
            get
            {
                return new StyleInspectorViewModel(null, null)
                {
                    CanChangeStyle = true,
                    Type = QueryPresentationType.ChartBar,
                    Style = new ChartStyleInspectorViewModel(null, null, null)
                };
            }
        }
    }
}
