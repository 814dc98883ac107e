/*
 * A filter entry for query navigation. It is either a show-all entry, labelled with a resource
 * text loaded once at type initialization, or an entry for one QueryType, labelled through
 * ClientHelper. The private constructors force creation through the two factory methods.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel
{
    public class NavigationFilterType
    {
        private const string StrShowAllId = "@LBL296";
        public static string StrShowAll;

        static NavigationFilterType()
        {
            StrShowAll = AtlasLabelResource.GetLabel(StrShowAllId);
        }

        public QueryType QueryType { get; set; }
        public string Label { get; set; }
        public bool IsShowAll { get; set; }

        /// <summary>
        /// QueryType stays at its default value here, so IsShowAll is what marks this entry as
        /// show-all.
        /// </summary>
        private NavigationFilterType()
        {
            IsShowAll = true;
            Label = StrShowAll;
        }
        public static NavigationFilterType CreateShowAll()
        {
            return new NavigationFilterType();
        }

        private NavigationFilterType(QueryType queryType)
        {
            QueryType = queryType;
            Label = ClientHelper.GetQueryTypeLabel(QueryType);
        }

        public static NavigationFilterType CreateQueryTypeFilter(QueryType queryType)
        {
            return new NavigationFilterType(queryType);
        }
    }
}
