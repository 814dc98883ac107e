using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using AtlasFormulas;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using Excel = Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas40.AIExcel
{
    /// <summary>
    /// The Excel add-in the VSTO host starts: the host hands in its application through the service
    /// provider, and the add-in works on the active workbook's names and custom XML parts.
    /// </summary>
    [StartupObject(0)]
    public sealed class ThisAddIn : AIBase.AddInBase
    {
        private readonly ApplicationFactory _factory;

        internal Excel.Application Application;

        public ThisAddIn(ApplicationFactory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider)
        {
            _factory = factory;
            Startup += ThisAddIn_Startup;
            Shutdown += (sender, e) => Addin_Shutdown();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Application = GetHostItem<Excel.Application>(typeof(Excel.Application), "Application");
            CustomTaskPanes = _factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            HostApplicationType = HostAppType.Excel;
            UserSettings = ClientService.GetSettings();
        }

        /// <summary>
        /// A name whose reference no longer resolves (for example "=#REF!") is not a report range.
        /// </summary>
        public static bool ValidRange(Excel.Name name)
        {
            try
            {
                return name.RefersToRange != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The designer's formula goes into the active cell.
        /// </summary>
        public override void InsertBalanceFormula(Query query)
        {
            Application.ActiveCell.Formula = FormulaBuilder.BuildBalanceFormula(query, false);
            base.InsertBalanceFormula(query);
        }

        public override void InsertTableFormula(Query query)
        {
            Application.ActiveCell.Formula = FormulaBuilder.BuildTableFormula(query, false);
            base.InsertTableFormula(query);
        }

        /// <summary>
        /// A new report is named after the next free report number at the active cell, its query is
        /// stored in the workbook under that name, and it is written there.
        /// </summary>
        public override void InsertReport(Query query)
        {
            var reports = new Reports();
            foreach (Excel.Name name in Application.ActiveWorkbook.Names)
            {
                reports.Load(string.Empty, name);
            }
            string reportName = "AtlasReport_" + reports.NextReportNo;
            Application.ActiveWorkbook.Names.Add(reportName, Application.ActiveCell);
            UpdateCustomXmlParts(ActiveCustomXMLParts, query, reportName);
            RefreshReport(query);
            base.InsertReport(query);
        }

        /// <summary>
        /// Runs the report's query and writes the report data from its named range's first cell on
        /// (the model's totals are R1C1 formulas), then points the name at the written cells.
        /// </summary>
        public override bool RefreshReport(Query query)
        {
            Excel.Name name = Application.ActiveWorkbook.Names.Cast<Excel.Name>()
                .FirstOrDefault(n => query.Report.Equals(Report.ReportNameFromRange(n)));
            if (name == null)
            {
                return false;
            }
            var report = new Report(Reports.ReportNo(name.Name), name);
            var reportData = new ReportData(query, Client().QueryGet(query), HostAppType.Excel,
                LedgerPeriods(query.DataConnection.Name), CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();
            Excel.Range output = name.RefersToRange.Worksheet.Cells[report.RowStart, report.ColStart].Resize[reportData.Rows, reportData.Columns];
            output.FormulaR1C1 = reportData.Data;
            Application.ActiveWorkbook.Names.Add(name.Name, output);
            return true;
        }

        public override void ShowDrillDown()
        {
            Query query = GetQueryAtSelection();
            if (query != null)
            {
                DrillDown(query);
            }
        }

        public override void Refresh()
        {
            Application.CalculateFull();
        }

        /// <summary>
        /// The cache formulas stored in the workbook, each under the cache it fills.
        /// </summary>
        public override Dictionary<DataSource, Query> CachedFormulas()
        {
            var caches = new Dictionary<DataSource, Query>();
            if (ActiveCustomXMLParts == null)
            {
                return caches;
            }
            foreach (CustomXMLPart customXmlPart in ActiveCustomXMLParts)
            {
                if (customXmlPart.SelectSingleNode("/Atlas/Query") == null)
                {
                    continue;
                }
                Query query = Xml2Query(customXmlPart.XML);
                if (query.QueryType == QueryType.Cache && query.OutputObjects.Count > 0)
                {
                    caches.Add(new DataSource(DataSourceType.Cache, query.OutputObjects.Last()), query);
                }
            }
            return caches;
        }

        /// <summary>
        /// A control is a workbook name; its values are its cells', as shown or as stored.
        /// </summary>
        public override string[] GetControlValues(string controlName, string attribute, bool isFormatted)
        {
            Excel.Name name = Application.ActiveWorkbook.Names.Cast<Excel.Name>()
                .FirstOrDefault(n => n.Name.Equals(controlName, StringComparison.OrdinalIgnoreCase));
            if (name == null || !ValidRange(name))
            {
                return null;
            }
            return name.RefersToRange.Cells.Cast<Excel.Range>()
                .Select(cell => Convert.ToString((object)(isFormatted ? cell.Text : cell.Value2), CultureInfo.CurrentCulture)).ToArray();
        }

        public override string RefEditSelection(string prompt, string title)
        {
            var range = Application.InputBox(prompt, title, Type: 8) as Excel.Range;
            return range == null ? null : range.get_Address();
        }

        public override CustomXMLParts ActiveCustomXMLParts
        {
            get { return Application.ActiveWorkbook == null ? null : Application.ActiveWorkbook.CustomXMLParts; }
        }

        public override void AtlasModeChanged()
        {
            if (AtlasRibbon != null && AtlasRibbon.AtlasRibbon != null)
            {
                AtlasRibbon.AtlasRibbon.Invalidate();
            }
        }

        protected override bool IsActiveWindow(object window)
        {
            return Equals(window, GetActiveWindow());
        }

        protected override object GetActiveWindow()
        {
            return Application.ActiveWindow;
        }
    }
}
