/*
 * Collects the connections of one query. After ReplaceAll renames them, the query is saved back to
 * the document manager according to its kind: client queries under their content control title,
 * and upload queries and batch tasks through their own save methods.
 */
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ReplaceQueryConnections : ReplaceQueryConnectionsBase
    {
        public ReplaceQueryConnections(IQuery query, IDocumentQueryManager saveManager)
        {
            Query = query;
            SaveManager = saveManager;
            // GetConnections returns null for a query of any other kind, and ToList then throws
            // ArgumentNullException.
            Connections = GetConnections(query).ToList();
        }

        private IQuery Query { get; }

        private IDocumentQueryManager SaveManager { get; }

        protected override void SaveInDocument()
        {
            // Nothing is saved when there is no manager or when the query is of another kind.
            if (SaveManager != null)
            {
                if (Query is ClientQuery)
                {
                    var cq = (ClientQuery) Query;
                    SaveManager.SaveQuery(cq.ContentControlTitle, cq);
                }
                else if (Query is UploadQuery)
                {
                    var uq = (UploadQuery) Query;
                    SaveManager.SaveUploadQuery(uq);
                }
                else if (Query is BatchTask)
                {
                    var bt = (BatchTask) Query;
                    SaveManager.SaveBatchTask(bt);
                }
            }
        }
    }
}
