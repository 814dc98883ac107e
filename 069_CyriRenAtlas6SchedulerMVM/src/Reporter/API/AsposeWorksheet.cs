/*
 * Wraps one Aspose.Cells worksheet for the reporting code, resolving cell addresses or defined
 * names into AsposeRange objects and exposing the sheet's tables as AsposeListObject wrappers. The
 * workbook and WorkbookEvents passed to Create go to every wrapper it builds.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    using System.Collections.Generic;
    using System.Linq;
    using Aspose.Cells;
    using Aspose.Cells.Tables;
    using CommonClient.AddIn.Excel;
    using CommonClient.AddIn.Excel.Reporting;

    public class AsposeWorksheet : IReportWorksheet, IWorksheet, IAsposeWorksheet
    {
        #region Constructor

        AsposeWorksheet(Worksheet worksheet, Workbook workbook, WorkbookEvents workbookEvents)
        {
            Worksheet = worksheet;
            Workbook = workbook;
            this.WorkbookEvents = workbookEvents;
        }

        #endregion Constructor

        #region Public Properties

        public Worksheet Worksheet { get; }

        #endregion Public Properties

        #region Private Properties

        private Workbook Workbook { get; }

        private WorkbookEvents WorkbookEvents { get; set; }

        #endregion Private Properties

        #region Private Methods
        /// <summary>
        /// Workbook-scoped names can point to other sheets, so results whose worksheet index
        /// differs from this sheet's are rejected.
        /// </summary>
        private IReportRange GetRangeOnSheet(string reportName)
        {
            var range = GetRange(reportName);
            if (range != null && range.Range.Worksheet.Index == Worksheet.Index)
            {
                return range;
            }

            return null;
        }

        /// <summary>
        /// A parsable address is created directly on this sheet. Otherwise defined names are
        /// matched case-insensitively: sheet-scoped names on this sheet go to the front and
        /// workbook-scoped ones to the back, so the local name wins, and sheet-scoped names of
        /// other sheets are ignored.
        /// </summary>
        public AsposeRange GetRange(string address)
        {
            var excelAddress = ExcelAddress.Parse(address);
            var workbook = Workbook;

            if (excelAddress != null)
            {
                return AsposeRange.Create(Worksheet.Cells.CreateRange(address), workbook, WorkbookEvents);
            }

            var ranges = new List<AsposeRange>();

            foreach (var name in workbook.Worksheets.Names)
            {
                if (name.Text.Equals(address, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    var rn = name.GetRange();
                    var asposeRange = AsposeRange.Create(rn, workbook, WorkbookEvents);
                    if (asposeRange != null)
                    {
                        if (IsWorkbookScopedName(name))
                        {
                            ranges.Add(asposeRange);
                        }
                        else if (rn.Worksheet == Worksheet)
                        {
                            ranges.Insert(0, asposeRange);
                        }
                    }
                }
            }

            return ranges.FirstOrDefault();
        }

        /// <summary>
        /// Treats a name whose full text has no sheet prefix as workbook-scoped; a null name or
        /// text gives false.
        /// </summary>
        private static bool IsWorkbookScopedName(Name name) => name?.FullText?.Contains("!") == false;

        public IList<RangeRect> GetListObjectRects()
        {
            var l = new List<RangeRect>();
            l.AddRange(EnumerateListObjects().Select((listObject) => listObject.GetRangeRect()).ToList());
            return l;
        }

        public IEnumerable<AsposeListObject> EnumerateListObjects()
        {
            // Lazy; each enumeration creates new wrappers.
            return Worksheet.ListObjects.Select(listObject => AsposeListObject.Create(listObject, Workbook, WorkbookEvents));
        }

        #endregion Private Methods

        #region Public Methods

        public static AsposeWorksheet Create(Worksheet worksheet, Workbook workbook, WorkbookEvents events)
        {
            if (worksheet == null)
            {
                return null;
            }

            return new AsposeWorksheet(worksheet, workbook, events);
        }

        /// <summary>
        /// Null when the address or name does not resolve to a range on this sheet.
        /// </summary>
        public RangeRect? GetRangeRect(string address)
        {
            var range = GetRangeOnSheet(address);
            return range?.GetRangeRect();
        }

        #endregion Public Methods
    }
}
