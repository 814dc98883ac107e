/*
 * Renames a query: references are updated using the old title first, and only then is the title
 * replaced with the new name.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class QueryHelper
    {
        public static void RenameAndUpdateReference(ClientQuery query, string newName)
        {
            ReferenceOperations.UpdateReferencesInClientQuery(query.ContentControlTitle, newName, query);
            query.ContentControlTitle = newName;
        }
    }
}
