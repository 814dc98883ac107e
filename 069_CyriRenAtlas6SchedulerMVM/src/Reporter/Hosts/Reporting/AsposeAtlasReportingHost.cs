/*
 * Adapts an Aspose.Cells workbook to the reporting engine's host interface. Query storage goes
 * through the DocumentManager, with queries found by their ContentControlTitle. Ranges, sheets and
 * names are wrapped in API.Aspose* objects that all share the WorkbookEvents instance created in
 * the constructor. Group and total styles are Aspose built-in styles created on the workbook.
 */
using Aspose.Cells;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting
{
    public class AsposeAtlasReportingHost : IReportRunnerHost
    {
        public AsposeAtlasReportingHost(Workbook asposeWorkbook, DocumentManager documentManager)
        {
            this.AsposeWorkbook = asposeWorkbook;
            this.DocumentManager = documentManager;
            this.WorkbookEvents = new API.WorkbookEvents();
        }

        /// <summary>
        /// Handed to every range, sheet and name wrapper this host creates, so they all share one
        /// instance.
        /// </summary>
        private API.WorkbookEvents WorkbookEvents { get; set; }
        private Workbook AsposeWorkbook { get; set; }
        private DocumentManager DocumentManager { get; set; }
        /// <summary>
        /// Returns zero or one query. The range must be an API.AsposeRange, since the cast throws
        /// otherwise. A query is added only when the range has a non-empty name that matches a
        /// saved query's ContentControlTitle.
        /// </summary>
        public List<ClientQuery> GetQueriesAtSelection(IReportRange range)
        {
            List<ClientQuery> queries = new List<ClientQuery>();
            string name = ((API.AsposeRange)range).GetName();

            if (!string.IsNullOrEmpty(name))
            {
                ClientQuery query = GetQueryByName(name);
                if (query != null)
                {
                    queries.Add(query);
                }
            }
            return queries;
        }

        public List<ClientQuery> GetSavedQueries()
        {
            return this.DocumentManager.GetQueries().ToList();
        }

        public void DeleteReportQuery(ClientQuery query)
        {
            this.DocumentManager.DeleteQuery(query.ContentControlTitle);
        }

        /// <summary>
        /// Reads the saved queries afresh and compares titles case-sensitively. Returns the first
        /// match when titles repeat, or null when none matches.
        /// </summary>
        public ClientQuery GetQueryByName(string queryName)
        {
            return GetSavedQueries().FirstOrDefault(q => q.ContentControlTitle.Equals(queryName));
        }

        public void SaveQueryInDocument(ClientQuery query)
        {
            this.DocumentManager.SaveQuery(query);
        }

        public IReportRange GetActiveSelectionRange()
        {
            throw new System.NotImplementedException();
        }

        public ClientQuery GetReportQueryAtSelection()
        {
            throw new System.NotImplementedException(string.Format("Selection not supported for {0} refreshing", Scheduler.Constants.APP_TITLE));
        }

        /// <summary>
        /// When ExcelAddress.Parse yields an address, the sheet is found by its SheetName and the
        /// whole address string is passed to CreateRange. Otherwise the text is treated as a
        /// workbook name: the first name whose Text equals it and whose wrapper is non-null is
        /// returned, or null if no name qualifies.
        /// </summary>
        public IReportRange GetExcelRange(string address)
        {
            ExcelAddress excelAddress = ExcelAddress.Parse(address);
            Workbook workbook = this.AsposeWorkbook;

            if(excelAddress != null)
            {
                return API.AsposeRange.Create(workbook.Worksheets[excelAddress.SheetName].Cells.CreateRange(address), workbook, this.WorkbookEvents);
            }
            else
            {
                // Aspose allows global names to be addressed directly, while Atlas expects SheetName!Name.
                return workbook.Worksheets.Names.Where(n => n.Text.Equals(address)).Select(n => API.AsposeRange.Create(n.GetRange(), workbook, this.WorkbookEvents)).FirstOrDefault(range => range != null);
            }
        }

        public void DeleteNamedRange(string name)
        {
            // Delete is skipped when Create returns null for the looked-up range.
            API.AsposeName namedRange = API.AsposeName.Create(this.AsposeWorkbook.Worksheets.GetRangeByName(name), this.WorkbookEvents);
            if (namedRange != null)
            {
                namedRange.Delete();
            }
        }

        /// <summary>
        /// Only Aspose ranges can be mapped back to their worksheet; any other IReportRange,
        /// including null, yields null.
        /// </summary>
        public IReportWorksheet GetSheet(IReportRange range)
        {
            if (range is API.AsposeRange)
            {
                return API.AsposeWorksheet.Create(((API.AsposeRange)range).Range.Worksheet, this.AsposeWorkbook, this.WorkbookEvents);
            }
            return null;
        }

        /// <summary>
        /// Lists the names of the pool styles at indices 0 to CountOfStylesInPool - 1, followed by
        /// the built-in Heading1 to Heading4 and Total styles. Null names are dropped and
        /// duplicates are kept, so a pool of 3 styles yields up to 8 names.
        /// </summary>
        public List<string> GetWorkbookStyles()
        {
            IEnumerable<Style> builtInStyles = new BuiltinStyleType[]
            {
                        BuiltinStyleType.Heading1,
                        BuiltinStyleType.Heading2,
                        BuiltinStyleType.Heading3,
                        BuiltinStyleType.Heading4,
                        BuiltinStyleType.Total

            }.Select(t => this.AsposeWorkbook.CreateBuiltinStyle(t));

            return Enumerable.Range(0, this.AsposeWorkbook.CountOfStylesInPool).Select(index => this.AsposeWorkbook.GetStyleInPool(index)).Concat(builtInStyles)
                .Select(style => style.Name)
                .Where(name => name != null)
                .ToList();
        }

        public void PostProcessHyperlinks(List<bool> columnHyperlinkBitFlags, List<IReportListObject> listObjects, IReportWorksheet worksheet)
        {

        }

        public IReportNamedRangeBackup CreateNamedRangeBackup()
        {
            return new NullNamedRangeBackup(this.AsposeWorkbook);
        }

        /// <summary>
        /// Each call returns an empty backup, so Backup and Restore must run on the same returned
        /// instance.
        /// </summary>
        public IReportManagedColumnsBackup CreateManagedColumnsBackup()
        {
            return new ManagedColumnsBackup();
        }

        public FormatterProvider GetFormatterProvider()
        {
            return new FormatterProvider(new GetColumnFormatterDelegate(ExcelDefaultFormats.FormatDataAspose), false);
        }

        public void SelectRange(IReportWorksheet activeSheet, IList<RangeRect> rangeRects)
        {
        }

        /// <summary>
        /// Levels 0 to 3 map to Heading1 to Heading4, so level 2 gets Heading3. Level 4 and deeper
        /// fall back to Title.
        /// </summary>
        public object GetGroupHeaderStyle(int groupLevel)
        {
            BuiltinStyleType[] builtinStyles = new BuiltinStyleType[]
            {
                        BuiltinStyleType.Heading1,
                        BuiltinStyleType.Heading2,
                        BuiltinStyleType.Heading3,
                        BuiltinStyleType.Heading4
            };

            if (groupLevel < builtinStyles.Length)
            {
                return this.AsposeWorkbook.CreateBuiltinStyle(builtinStyles[groupLevel]);
            }

            return this.AsposeWorkbook.CreateBuiltinStyle(BuiltinStyleType.Title);
        }

        /// <summary>
        /// Every group level uses the Total style; groupLevel is not consulted.
        /// </summary>
        public object GetGroupTotalStyle(int groupLevel)
        {
            return this.AsposeWorkbook.CreateBuiltinStyle(BuiltinStyleType.Total);
        }

        public object GetGrandTotalStyle()
        {
            return this.AsposeWorkbook.CreateBuiltinStyle(BuiltinStyleType.Total);
        }

        public object GetCompactGroupHeaderStyle()
        {
            return this.AsposeWorkbook.CreateBuiltinStyle(BuiltinStyleType.Heading4);
        }
    }
}
