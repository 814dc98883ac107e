/*
 * Answers the control resolver's questions against an Aspose workbook with no live UI. It finds
 * the queries whose names sit under the active sheet's selection and looks up parameters and
 * queries through the document manager. It also resolves addresses and intersections through the
 * wrapped workbook. A reference range is held as state: GetRange resolves addresses relative to
 * whichever range SetReferenceRange last stored, or to none after ResetReferenceRange, so results
 * depend on the order of those calls.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using Aspose.Cells;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.ControlResolver
{
    public class AsposeControlResolverHost : IExcelControlResolverHost
    {
        private API.AsposeWorkbook Workbook { get; set; }

        private DocumentManager DocumentManager { get; set; }

        public AsposeControlResolverHost(API.AsposeWorkbook workbook, DocumentManager documentManager)
        {
            Workbook = workbook;
            DocumentManager = documentManager;
        }

        /// <summary>
        /// Runs lazily as an iterator, so the selection is read only when the caller enumerates;
        /// each name found in the selected range is resolved with DocumentManager.GetQuery and
        /// names with no matching query are skipped.
        /// </summary>
        public IEnumerable<ClientQuery> GetQueriesAtSelection()
        {
            IControlRange selection = GetSelection();
            if (selection != null)
            {
                // The cast relies on GetSelection building its result with AsposeRange.Create.
                IEnumerable<string> queryNames = ((API.AsposeRange)selection).GetNamesInRange();
                foreach (ClientQuery query in queryNames.Select(name => DocumentManager.GetQuery(name)))
                {
                    if(query != null)
                        yield return query;
                }
            }
        }

        public DocumentParameter ResolveParameter(string parameterName)
        {
            return DocumentManager.GetParameter(parameterName);
        }

        /// <summary>
        /// Matches on ContentControlTitle with an ordinal, case-sensitive comparison, returns the
        /// first match in document order and null when none matches.
        /// </summary>
        public ClientQuery GetQueryByName(string queryName)
        {
            return DocumentManager.GetQueries().FirstOrDefault(q => string.Equals(q.ContentControlTitle, queryName));
        }

        /// <summary>
        /// Only the first rectangular area of the active sheet's selection is used; further
        /// selected areas are ignored, and null is returned when nothing is selected.
        /// </summary>
        public IControlRange GetSelection()
        {
            var workbook = Workbook.Workbook;
            int activeSheetIndex = workbook.Worksheets.ActiveSheetIndex;
            var worksheet = workbook.Worksheets[activeSheetIndex];
            if (worksheet != null)
            {
                System.Collections.ArrayList selectedRanges = worksheet.GetSelectedRanges();
                var range = selectedRanges?.OfType<Aspose.Cells.Range>().FirstOrDefault();
                if (range != null)
                {
                    return API.AsposeRange.Create(range, worksheet.Workbook, Workbook.WorkbookEvents);
                }
            }

            return null;
        }

        public IControlRange GetRange(string address)
        {
            return Workbook.GetRange(address, ReferenceRange);
        }

        /// <summary>
        /// Ranges that are not AsposeRange reach the workbook as null through the as casts.
        /// </summary>
        IControlRange IExcelControlResolverHost.GetCellsIntersection(IControlRange left, IControlRange right)
        {
            return Workbook.GetCellsIntersection(left as API.AsposeRange, right as API.AsposeRange);
        }

        public IControlLifeTimeManager CreateLifeTimeManager()
        {
            return new API.AsposeLifeTimeManager();
        }

        public void ResetReferenceRange()
        {
            ReferenceRange = null;
        }

        #region Reference handling

        private API.AsposeRange ReferenceRange { get; set; }

        /// <summary>
        /// A range of any other implementation is stored as null, which has the same effect as
        /// ResetReferenceRange.
        /// </summary>
        public void SetReferenceRange(IControlRange referenceRange)
        {
            ReferenceRange = referenceRange as API.AsposeRange;
        }

        public IControlRange GetReferenceRange()
        {
            return ReferenceRange;
        }
        #endregion
    }
}
