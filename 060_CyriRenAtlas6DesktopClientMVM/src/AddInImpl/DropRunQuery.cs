/*
 * Sends query results to the content container recorded when the drop happened, so a report,
 * chart, formula or lookup lands where it was dropped. The constructor keeps the AddInAtlas and
 * casts the drop info to DesktopClientDropInfo. The drop info must be of that type, or DropInfo is
 * null and any Insert call fails on its first line. Each Insert method reads the container, passes
 * the result to the matching AddInAtlas Write method, then sets the container's Error. With a null
 * container nothing is written and the error text goes nowhere.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.Query;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Controls.MVM;
    using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
    
    public class DropRunQuery : IRunQuery
    {
        public DesktopClientDropInfo DropInfo { get; private set; }

        public DropRunQuery(AddInAtlas addin, IDropInfo dropInfo)
        {
            this.Addin = addin;
            this.DropInfo = dropInfo as DesktopClientDropInfo;
        }

        private AddInAtlas Addin { get; set; }

        public void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            var content = this.DropInfo.ContentContainer;
            if (content != null)
            {
                // The report writer gets an error flag: a null or empty error passes false, any
                // other text passes true.
                this.Addin.WriteReport(query, result, content, !string.IsNullOrEmpty(error));
            }
            // The error is assigned after writing, whatever its value, so null or empty text
            // replaces what the container held before.
            if (content != null)
                content.Error = error;
        }

        public void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            var content = this.DropInfo.ContentContainer;
            if (content != null)
            {
                this.Addin.WriteChart(query, result, content);
            }
            if (content != null)
                content.Error = error;
        }

        public void InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
        {
            var content = this.DropInfo.ContentContainer;
            if (content != null)
            {
                this.Addin.WriteFormula(query, formula, content);
            }
            if (content != null)
                content.Error = error;
        }

        public void InsertLookup(ClientQuery query, string error, bool isRefreshing)
        {
            var content = this.DropInfo.ContentContainer;
            if (content != null)
            {
                // Lookups are always written with the fixed "*" argument and receive isRefreshing;
                // the other Insert methods do not pass that flag on.
                this.Addin.WriteLookup(query, "*", content, isRefreshing);
            }
            if (content != null)
                content.Error = error;
        }
    }
}
