namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    using System;

    using CyriRen.Atlas6.AddIn.Base;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.Report.Presentation;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query; 
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Controls.MVM;
    using CyriRen.Atlas6.Controls.MVM.Panes;
    using CyriRen.Atlas6.CommonClient.Common;
    using CyriRen.Atlas6.CommonClient.AddIn.Common;

    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;

    using TextRange = Microsoft.Office.Interop.PowerPoint.TextRange;
    using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Linq;
    using System.IO;
    using System.Reflection;

    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed class ThisAddIn : AddInBase, IRunQuery, IPowerPointReport
    {
        #region Fields

        private const int TextShapeWidth = 320;
        private const int TextShapeHeight = 10;
        private const int TextShapeLeft = 10;
        private const int TextShapeTop = 10;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        internal Microsoft.Office.Interop.PowerPoint.Application Application;

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        private object missing = System.Type.Missing;

        #endregion

        #region Properties

        private PowerPointDocumentFactory DocumentFactory { get; set; }

        public PowerPointEvents Events { get; set; }

        #endregion

        #region Startup/Shutdown

        private void InternalStartup()
        {
            Startup += new EventHandler(this.OnAddinStartup);
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddinStartup(object sender, EventArgs e)
        {
            this.OnAddinStartup();
        }

        #endregion

        public override void OnAtlasInitialized()
        {
            base.OnAtlasInitialized();
            DocumentFactory = new PowerPointDocumentFactory(Application, CustomTaskPanes);
            DocumentFactory.Enable();

            Events = new PowerPointEvents(Application);
            Events.ValueChanged += OnValueChanged;
            Events.SelectionChanged += OnSelectionChanged;
            Application.AfterPresentationOpen += OnPresentationOpened;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public override IAddInDocument ActiveDocument
        {
            get
            {
                try
                {
                    return DocumentFactory.Find(PowerPointCore.GetActivePresentation(Application));
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to get ActiveDocument", ex, EventLogEntryType.Error);
                    return null;
                }
            }
        }

        public override HostAppType HostApplicationType
        {
            get { return HostAppType.Powerpoint; }
        }

        public override RunQueryBase GetQueryRunner()
        {
            return new RunQuery(this);
        }

        #region IRunQuery

        private void InsertRefreshLookup(ClientQuery query, bool isRefresh)
        {
            Shape shape = GetOrCreateShape(query, isRefresh);
            if (shape != null)
            {
                string text = PowerPointCore.GetShapeText(shape);
                if (!isRefresh && string.IsNullOrEmpty(text))
                    text = "*";
                
                PowerPointCore.SetShapeText(shape, text);
                if (!isRefresh)
                {
                    PowerPointCore.SelectShape(shape);
                }
                Marshal.ReleaseComObject(shape);
            }
        }

        private void InsertRefreshTextShape(ClientQuery query, string value, bool isRefresh)
        {
            Shape shape = GetOrCreateShape(query, isRefresh);
            if (shape != null)
            {
                PowerPointCore.SetShapeText(shape, value);
                Marshal.ReleaseComObject(shape);
            }
        }

        private Shape GetOrCreateShape(ClientQuery query, bool isRefresh)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation pres = Application.ActivePresentation;
            Shape shape = null;
            if (pres != null)
            {
                string shapeId = query.ContentControlTitle;
                shape = PowerPointCore.GetShapeById(pres, shapeId);
                if (!isRefresh)
                {
                    if (shape == null)
                    {   shape = PowerPointCore.GetActiveSlide(Application).Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, TextShapeLeft, TextShapeTop, TextShapeWidth, TextShapeHeight);
                    }
                    PowerPointCore.SetId(shape, shapeId);
                }
            }
            return shape;
        }

        #endregion

        /// <summary>
        /// The caches the presentation's queries read are built again on the client service as
        /// the presentation opens; one that fails is logged and the others still run.
        /// </summary>
        private void UpdatePresentationCaches(Microsoft.Office.Interop.PowerPoint.Presentation pres)
        {
            foreach (var query in AddInQueryManager.GetSavedQueries().Where(q => q.Presentation is CachePresentation).ToList())
            {
                try
                {
                    Controller.RunCacheSchemaOnly(query);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(string.Format("Failed to initialize cache '{0}' on presentation open", query.ContentControlTitle), ex, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Called when PowerPoint opens a presentation.
        /// </summary>
        private void OnPresentationOpened(Microsoft.Office.Interop.PowerPoint.Presentation pres)
        {   
            //if unmatched queries are located, we will need to re-populate the reports.
            UpdatePresentationCaches(pres);
            base.OnDocumentOpened();            
        }

        /// <summary>
        /// Called to insert a report into the presentation in response to the user running a report
        /// </summary>
        /// <param name="queryResult"></param>
        private void InsertRefreshReport(ClientQuery query, IQueryResult queryResult, string error, bool isRefreshing)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation pres = Application.ActivePresentation;
            if (pres != null)
            {
                if (isRefreshing)
                {

                    Shape place = PowerPointCore.GetShapeById(pres, query.ContentControlTitle);
                    if (place != null)
                    {
                        Slide slide = PowerPointCore.GetSlide(place);
                        if (slide != null)
                        {
                            ReportWriterBase reportWriter = new ReportWriterPowerPoint(this, new ReportSelection(slide, place));
                            if (string.IsNullOrEmpty(error))
                            {
                                reportWriter.Write(query, queryResult);
                            }
                            else
                            {
                                reportWriter.WriteError(query, error);
                            }
                        }
                    }
                }
                else
                {
                    Slide slide = PowerPointCore.GetActiveSlide(Application);
                    Shape place = GetSelectedShape();

                    if (slide != null)
                    {
                        ReportSelection selection = new ReportSelection(slide, place);
                        ReportWriterBase reportWriter = new ReportWriterPowerPoint(this, selection);

                        if (string.IsNullOrEmpty(error))
                        {
                            reportWriter.Write(query, queryResult);
                        }
                        else
                        {
                            reportWriter.WriteError(query, error);
                        }
                        SaveQueryInDocument(query);
                        PowerPointCore.SelectSlide(selection.Slide);
                        PowerPointCore.SelectShape(selection.Shape);
                    }
                }
            }
        }

        /// <summary>
        /// Called when PowerPoint triggers a Shape.OnTextChanged event which will be asynchronous.
        /// </summary>
        private void OnValueChanged(Shape shape, string oldvalue, string newvalue)
        {
            base.OnValueChanged(shape);
        }

        /// <summary>
        /// Called when PowerPoint triggers a DocumentWindow.OnShapeSelection event which will be asynchronous.
        /// </summary>
        private void OnSelectionChanged(Shape shape)
        {
            base.OnSelectionChanged(shape);   
        }
        
        private void InsertRefreshFormula(ClientQuery query, string value, bool isRefresh)
        {
            InsertRefreshTextShape(query, value, isRefresh);

        }

        /// <summary>
        /// Gets the cached queries.
        /// </summary>
        protected override Dictionary<DataSource, ClientQuery> CachedFormulas()
        {
            var dictQueries = AddInQueryManager.GetSavedQueries().Where(q => q.Presentation is CachePresentation).ToArray()
                .Select(c => new { Query = c, Ds = DataSource.Create(Common.PCL.DataSourceType.Cache, c.ContentControlTitle, c.ContentControlTitle) })
                .ToDictionary(c => c.Ds, c => c.Query);
            return dictQueries;
        }

        private static void BuildReportDrillDownContextValues(DrillDownContext context, ClientQuery query, object selection, ReportPresentation report)
        {
            var shape = (Shape)selection;
            if (PowerPointCore.GetTableAtSelection(shape) == null)
                return;
            int columnIndex = PowerPointCore.GetSelectedTableColumnIndex(shape);
            if (columnIndex >= 0 && columnIndex < report.OutputColumns.Count)
                context.Column = report.OutputColumns[columnIndex];
        }

        protected override Microsoft.Office.Core.CustomXMLParts GetActiveCustomXMLParts()
        {
            bool hasActivePresentation;
            try { hasActivePresentation = Application.ActivePresentation != null; }
            catch { hasActivePresentation = false; }
            CustomXMLParts customXMLParts;
            try { customXMLParts = hasActivePresentation ? Application.ActivePresentation.CustomXMLParts : null; }
            catch { customXMLParts = null; }
            return customXMLParts;
        }

        public override string[] GetControlNames()
        {
            var slide = PowerPointCore.GetActiveSlide(Application);
            return PowerPointHelper.GetShapesList(slide).Select((shape) => PowerPointCore.GetId(shape)).ToArray();
        }

        protected override List<ClientQuery> InternalGetQueriesAtSelection(object selection)
        {
            Microsoft.Office.Interop.PowerPoint.Shape shape = selection as Microsoft.Office.Interop.PowerPoint.Shape;
            List<ClientQuery> queries = new List<ClientQuery>();
            if (shape != null)
            {
                string shapeId = PowerPointCore.GetId(shape);
                ClientQuery query = AddInQueryManager.GetQuery(shapeId);
                if (query != null)
                {
                    queries.Add(query);
                }
            }
            return queries;
        }

        /// <summary>
        /// Returns the shape object if an object has been selected. If no shape is selected or
        /// if it is in editing mode (e.g. cursor is inside a text box), the return value is null
        /// </summary>
        public override object GetActiveSelection()
        {
            return GetSelectedShape();
        }

        private Shape GetSelectedShape()
        {
            try
            {
                DocumentWindow window = Application.ActiveWindow;
                Selection selection = window.Selection;
                if (selection.Type != PpSelectionType.ppSelectionNone)
                {
                    Microsoft.Office.Interop.PowerPoint.ShapeRange range = selection.ShapeRange;
                    Shape shape = range[1];
                    Marshal.ReleaseComObject(window);
                    Marshal.ReleaseComObject(selection);
                    Marshal.ReleaseComObject(range);
                    return shape;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries to resolve whether a control is designated by the given controlName, and if it is, obtain the value
        /// from that control, to be used for execution time parameter resolution.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>The resolved values; IsResolved is true if the controlName is resolved</returns>
        public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
        {
            bool isResolved = false;
            ResolveControlResult result = new ResolveControlResult();
            using (var manager = new ComManager())
            {
                parameter.ControlName = parameter.ControlName.Replace("=", ""); // Important: remove prefix

                if (parameter.IsContextual)
                {
                    ClientQuery contextQuery = GetQueriesAtSelection(GetActiveSelection()).FirstOrDefault();
                    Microsoft.Office.Interop.PowerPoint.Shape shape = GetSelectedShape();
                    Microsoft.Office.Interop.PowerPoint.Table table = PowerPointCore.GetTableAtSelection(shape);
                    if (table != null)
                    {
                        manager.Add(table);
                        /*
                         * Populate the values from the selection
                         */
                        var columnLabels = PowerPointCore.GetTableColumnLabels(table).ToList();
                        int index = columnLabels.IndexOf(parameter.ControlName);
                        if (index < 0 && contextQuery?.Presentation is ReportPresentation)
                        {
                            // get control names
                            var columns = ((ReportPresentation)contextQuery.Report).OutputColumns.Where(col => col.IsVisible).ToList();
                            ReportColumn column = columns.FirstOrDefault(c => c.Name.Equals(parameter.ControlName, StringComparison.InvariantCultureIgnoreCase));
                            index = columns.IndexOf(column);
                        }
                        var rowValues = index >= 0 ? PowerPointCore.GetRowValuesFromSelection(shape).ToArray() : new object[0];
                        if (index >= 0 && index < rowValues.Length)
                        {
                            result.Values.Add(rowValues[index]);
                            isResolved = true;
                        }
                    }
                    if (!isResolved && contextQuery != null)
                    {
                        /* Drill down report. Pass through to parent report to get the field */
                        FieldString field = contextQuery.UnionQuery.MasterQueries.SelectMany(m => m.ServerQueries.SelectMany(s => s.GetRangeFields())).FirstOrDefault(item => item.Name.Equals(parameter.ControlName, StringComparison.InvariantCultureIgnoreCase));
                        if (field != null)
                        {
                            result.Values.Add(field.Value);
                            isResolved = true;
                        }
                    }
                }
                if (!isResolved)
                {
                    var pres = manager.Add(Application.ActivePresentation);
                    var shape = manager.Add(PowerPointCore.GetShapeById(pres, parameter.ControlName));
                    if (shape != null)
                    {
                        result.Values.Add(PowerPointCore.GetShapeText(shape));
                        isResolved = true;
                    }
                }
                if (!isResolved)
                {
                    var value = this.Controller.ResolveParameter(parameter.ControlName);
                    if (value != null)
                    {
                        result.Values.Add(value.Value);
                        isResolved = true;
                    }
                }
                result.IsResolved = isResolved;
            }
            return result;
        }

        /// <summary>
        /// Activates the View and inserts a text box to enable editing of a field name
        /// </summary>
        public override void InsertField(string name)
        {
            Slide slide = PowerPointCore.GetActiveSlide(Application);
            if (slide != null)
            {
                var shape = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, TextShapeLeft, TextShapeTop, TextShapeWidth, TextShapeHeight);
                PowerPointCore.SetId(shape, name);
                PowerPointCore.SetShapeText(shape, name);
            }
        }

        /// <param name="controlName"></param>
        /// <param name="text"></param>
        /// <param name="isContextual"></param>
        public override void SetTextContent(String controlName, string text, Boolean isContextual = false)
        {
            controlName = (controlName ?? "").Replace("=", "");
            Shape shape = PowerPointCore.GetShapeById(Application.ActivePresentation, controlName);
            if (shape != null)
                PowerPointCore.SetShapeText(shape, text);
        }

        /// <summary>
        /// Given the specified selection, gets a set of queries that will be affected by a change in the value of the
        /// selection, which will trigger recalculation.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public override IList<ClientQuery> GetQueriesAffectedByValueChange(object selection)
        {
            string shapeId=string.Empty;
            if (selection is Microsoft.Office.Interop.PowerPoint.Shape)
            {
                shapeId = PowerPointCore.GetId(selection as Microsoft.Office.Interop.PowerPoint.Shape);
            }
            else if (selection is Common.PCL.PresentationLayer.Projects.DocumentParameter)
            {
                shapeId = ((Common.PCL.PresentationLayer.Projects.DocumentParameter)selection).Name;
            }
            return AddInQueryManager.GetQueriesReferingTo(shapeId);
        }

        /// <summary>
        /// Check whether a shape with the given name exists in the active presentation
        /// </summary>
        /// <param name="contentName"></param>
        public override bool ContentNameExists(string contentName)
        {
            var pres = Application.ActivePresentation;
            return pres != null && PowerPointCore.GetShapeById(pres, contentName) != null;
        }

        #region IRunQuery

        void IRunQuery.InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            InsertRefreshReport(query, result, error, isRefreshing);
        }

        void IRunQuery.InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            throw new NotSupportedException("Charts not supported in PowerPoint");
        }

        void IRunQuery.InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
        {
            InsertRefreshFormula(query, string.IsNullOrEmpty(error) ? formula : error, isRefreshing);
        }

        void IRunQuery.InsertLookup(ClientQuery query, string error, bool isRefreshing)
        {
            InsertRefreshLookup(query, isRefreshing);
        }

        #endregion 

        public override List<ControlEntry> GetDocumentControls()
        {
            List<ControlEntry> result = new List<ControlEntry>();
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = Application.ActivePresentation;
            if (presentation != null)
            {
                foreach (Slide slide in presentation.Slides.OfType<Slide>().ToArray())
                {
                    foreach (Shape shape in PowerPointHelper.GetShapesList(slide).Where((shape) => !string.IsNullOrEmpty(PowerPointCore.GetId(shape))))
                    {
                        ControlDetail detail = new ControlDetail(slide, shape);
                        var control = (new ControlEntry(detail.SlideLabel, detail.ShapeName) { Details = detail });
                        result.Add(control);
                    }
                }
            }
            return result;
        }

        public override void SelectControl(ControlEntry control)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = Application.ActivePresentation;
            if (presentation != null)
            {
                ControlDetail detail = control.Details as ControlDetail;
                if (detail != null)
                {
                    Slide slide = PowerPointCore.GetSlideByIndex(Application, detail.SlideIndex);
                    if (slide != null)
                    {
                        Shape shape = PowerPointCore.GetShapeById(presentation, detail.ShapeName);
                        PowerPointCore.SelectShape(slide, shape);
                    }
                }
            }
        }

        public override void SelectControl(string controlName)
        {
            Shape shape = PowerPointCore.GetShapeById(Application.ActivePresentation, controlName);
            if (shape != null)
            {
                Slide slide = PowerPointCore.GetSlide(shape);
                if (slide != null)
                {

                    PowerPointCore.SelectShape(slide, shape);
                }
            }
        }

        public override ControlEntry GetSelectedControl()
        {
            ControlEntry result = null;
            Shape shape = GetSelectedShape();
            if (shape != null && !string.IsNullOrEmpty(PowerPointCore.GetId(shape)))
            {
                Slide slide = shape.Parent as Slide;
                if (slide != null)
                {
                    ControlDetail detail = new ControlDetail(slide, shape);
                    result = (new ControlEntry(detail.SlideLabel, detail.ShapeName) { Details = detail });
                }
            }
            return result;
        }

        public override void RenameControlName(string oldName, string newName)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = Application.ActivePresentation;
            if (presentation != null)
            {
                Shape shape = PowerPointCore.GetShapeById(presentation, oldName);
                if (shape != null)
                {
                    PowerPointCore.SetId(shape, newName);
                }
            }
        }

        void IPowerPointReport.InsertTable(object selection, String title, object[,] data, bool hasTotals, List<string> columnTypes, List<bool> columnHyperlinkBitFlags)
        {
            ReportSelection sel = (ReportSelection)selection;
            
            Slide slide = sel.Slide;
            Shape shape = sel.Shape;

            // Store old format
            var left = 10f;
            var top = 10f;
            TableFormat tableFormat = null;
            if (shape != null)
            {
                if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    tableFormat = new TableFormat();
                    tableFormat.Copy(shape.Table);
                }
                left = shape.Left;
                top = shape.Top;
                shape.Delete();
            }
            // Create new shape table
            shape = slide.Shapes.AddTable(data.GetLength(0), data.GetLength(1), left, top);
            sel.Shape = shape; //IMPORTANT: having tracked the selection in a variable since we don't trust Effective PowerPoint 2016  :)

            // For right alignment
            var isIntegerFlags = columnTypes.Select((type, i) => type.Equals("Integer") || type.Equals("Real") || type.Equals("Int16") || type.Equals("Int64")).ToList();

            // Fill the shape table
            for (int i = 0; i < data.GetLength(0); i++)
            {
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    bool hasHyperlink = columnHyperlinkBitFlags[j];
                    Microsoft.Office.Interop.PowerPoint.Cell cell = shape.Table.Cell(i + 1, j + 1);
                    
                    // For right alignment
                    if (isIntegerFlags[j])
                    {
                        TextRange2 tr = PowerPointCore.GetShapeTextRange(cell.Shape);
                        if (tr != null)
                            tr.ParagraphFormat.Alignment = Microsoft.Office.Core.MsoParagraphAlignment.msoAlignRight;
                    }

                    // Whether the cell contains hyperlink or not, set display value
                    var cellFullValue = (data[i, j] == null ? "" : data[i, j].ToString());
                    var cellHyperValue = "";
                    var cellLabel = "";
                    var cellIsHyperlink = false;
                    if (hasHyperlink)
                    {
                        var hyper = FormulaConstants.MatchHyperlink(cellFullValue);
                        if (!hyper.IsEmpty)
                        {
                            cellLabel = hyper.Label;
                            cellHyperValue = hyper.Url;
                            cellIsHyperlink = true;
                            cellFullValue = cellLabel;
                        }
                    }
                    PowerPointCore.SetShapeText(cell.Shape, cellFullValue);

                    // Assign target URL if hyperlink
                    if (cellIsHyperlink && cell.Shape.HasTextFrame == MsoTriState.msoTrue)
                    {
                        PpMouseActivation mouseActivation = Microsoft.Office.Interop.PowerPoint.PpMouseActivation.ppMouseClick;
                        ActionSetting action = cell.Shape.TextFrame.TextRange.ActionSettings[mouseActivation];
                        action.Action = Microsoft.Office.Interop.PowerPoint.PpActionType.ppActionHyperlink;
                        action.Hyperlink.Address = cellHyperValue;
                        action.Hyperlink.TextToDisplay = cellLabel;
                    }                        
                }
            }

            if (hasTotals)
                shape.Table.LastRow = true;

            if (tableFormat != null)
                tableFormat.Apply(shape.Table);

            // Set shape table name
            PowerPointCore.SetId(shape, title);
        }

        public override string GetControlText(object control)
        {
            Shape shape = control as Shape;
            if (shape != null)
            {
                return PowerPointCore.GetShapeText(shape);
            }
            return null;
        }

        public override string PickRange(string label)
        {
            List<PageItem> pages = new List<PageItem>();
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = Application.ActivePresentation;
            foreach (IGrouping<string, ControlEntry> group in GetDocumentControls().GroupBy((content) => content.DocumentPage))
            {
                string page = group.Key;
                List<ContentItem> children = new List<ContentItem>();
                PageItem pageItem = new PageItem() { Title = page };
                pages.Add(pageItem);

                foreach (ControlEntry contentItem in group)
                {
                    string shapeName = ((ControlDetail)contentItem.Details).ShapeName;
                    Shape shape = PowerPointCore.GetShapeById(presentation, shapeName);
                    string text = PowerPointCore.GetShapeText(shape);
                    string name = '=' + shapeName; // prefix
                    children.Add(new TextContentItem(text, shapeName, name, null));
                }
                pageItem.Children.AddRange(children);
            }

            try
            {
                var pageParams = base.AddInQueryManager.GetParameters().Select(paramItem => new TextContentItem(((paramItem.Value ?? string.Empty)).ToString(), paramItem.Name, '=' + paramItem.Name, null)).ToArray();
                if (pageParams.Any())
                {
                    var pageItem = new PageItem() { Title = "Parameters" };
                    pageItem.Children.AddRange(pageParams);
                    pages.Insert(0, pageItem);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to retrieve parameters in Word document", ex, EventLogEntryType.Error);
            }

            PickControlViewModel viewModel = new PickControlViewModel(pages) { Title = "Pick content" };
            Controller.View.ShowPickControlDialog(viewModel);
            return viewModel.Result ?? string.Empty;
        }

        public override DrillDownContext GetDrillDownContext(object selection)
        {
            ClientQuery query = base.GetQueriesAtSelection(selection).FirstOrDefault();
            DrillDownContext result = null;
            if (query != null)
            {
                /*
                 * Context query and selection column of report
                 */
                ReportColumn column = null;
                try
                {
                    if (query.Presentation is ReportPresentation)
                    {
                        Shape shape = GetSelectedShape();
                        Microsoft.Office.Interop.PowerPoint.Table table = PowerPointCore.GetTableAtSelection(shape);
                        if (table != null)
                        {
                            int columnIndex = PowerPointCore.GetSelectedTableColumnIndex(shape);
                            var columns = ((ReportPresentation)query.Report).OutputColumns.Where(col => col.IsVisible).ToList();
                            if (columnIndex >= 0 && columnIndex < columns.Count)
                            {
                                column = columns[columnIndex];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    AtlasEventLog.Write("Failed to get selected report column for drill down", EventLogEntryType.Information, AtlasEventLog.EventSource.Ignorable);
                    column = null;
                }

                result = new DrillDownContext
                {
                    Query = query,
                    Column = column,
                };
            }
            else
            {
                /*
                 * Context dataview
                 */
                Shape shape = GetSelectedShape();
                if (shape != null)
                {
                    string name = PowerPointCore.GetId(shape);
                    if (!string.IsNullOrEmpty(name))
                    {
                        NameContext nameContext = new NameContext(name);
                        Common.PCL.PresentationLayer.Projects.Project project = base.DocumentQueryManager.GetProject(nameContext.Name);
                        if (project != null)
                        {
                            nameContext.ContextQueries.Add(new Dataview(project));
                        }
                        result = new DrillDownContext();
                        result.Names.Add(nameContext);
                    }
                }
            }

            return result;
        }

        public override void RemoveUnusedQueries()
        {
            AddInQueryManager.RemoveUnusedQueries(
                (id) => {
                    var pres = PowerPointCore.GetActivePresentation(Application);
                    bool exists = false;
                    if (pres != null)
                    {
                        exists = PowerPointCore.GetShapeById(pres, id) != null;
                    }
                    return exists;
                });
        }

        public override void InsertLookupValue(ClientQuery query, object control, string value)
        {
            Shape shape = control as Shape;
            if (shape != null)
            {
                PowerPointCore.SetShapeText(shape, value ?? "");
                Events.RaiseValueChanged(shape);
            }
        }

        #region VSTO generated code

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.PowerPoint.Application>(typeof(Microsoft.Office.Interop.PowerPoint.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        #endregion
    }
}
