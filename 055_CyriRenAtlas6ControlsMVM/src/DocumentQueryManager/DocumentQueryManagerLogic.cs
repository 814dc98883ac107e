/*
 * Deletes saved queries whose presentation is one of five kinds and whose content control title
 * the caller's predicate reports as missing. Each deletion goes through the manager, keyed by that
 * title.
 */
using System;
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.DocumentQueryManager
{
    public class DocumentQueryManagerLogic
    {
        public void RemoveUnusedQueries(IDocumentQueryManager document, Predicate<string> isContentExist)
        {
            // The snapshot keeps this loop independent of the deletions made through the manager
            // below.
            foreach (var queryname in document.GetSavedQueries().ToList())
            {
                var type = queryname.GetPresentationType();
                if (type == typeof(ReportPresentation) ||
                    type == typeof(PivotPresentation) ||
                    type == typeof(ChartPresentation) ||
                    type == typeof(FormulaPresentation) ||
                    type == typeof(LookupPresentation))
                {
                    var reference = queryname.ContentControlTitle;
                    if (!isContentExist(reference))
                    {
                        document.DeleteQuery(reference);
                    }
                }
            }
        }
    }
}
