/*
 * Puts query results into Word content controls. The IRunQuery members route to
 * InsertRefreshReport, InsertRefreshFormula or InsertRefreshLookup. Each of these either finds the
 * content control already titled for the query (refresh) or gets or creates one at the selection,
 * then writes text or, through InsertReportData and ReportWriterWord, a report. The IWordReport
 * members InsertParagraph and InsertTable take that content control as their selection argument
 * and the InsertReportContext as their context. WordEvents and DocumentFactory stay null until
 * OnAtlasInitialized runs. Bulk edits switch WordEvents.IsEventsEnabled off and restore the saved
 * value in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Word;
using Office = Microsoft.Office.Core;

using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Security.Cryptography;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Controls.MVM.Panes;
using myApp = System.Windows.Forms.Application;
using CyriRen.Atlas6.AddIn.Base;
using System.Runtime.InteropServices;
using System.Windows;
using System.Runtime.CompilerServices;
using CyriRen.Atlas6.AddIn.Word.Properties;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace CyriRen.Atlas6.AddIn.Word
{
    using Word = Microsoft.Office.Interop.Word;

    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : AddInBase, IWordReport, IRunQuery
    {
        /// <summary>
        /// Subtotal and grand-total tables get the same named Word table style; InsertTable applies
        /// it through WordCore.SetTableStyle.
        /// </summary>
        private const string REPORT_TABLE_STYLE_SUBTOTAL = "Plain Table 2";
        private const string REPORT_TABLE_STYLE_GRANDTOTAL = "Plain Table 2";
        /// <summary>
        /// Used by InsertTextValue: when setting text that contains line breaks throws, each break
        /// becomes this single space and the write is retried.
        /// </summary>
        private const string FormulaNewLineReplacement = " ";

        #region Insert in Content Control

        /// <summary>
        /// Replaces the content of one content control with a query's report or error text.
        /// Clearing, paragraph preparation, writing and formatting must run in this order, and the
        /// selection is saved first and put back at the end.
        /// </summary>
        private void InsertReportData(ClientQuery query, IQueryResult queryResult, string error, Word.ContentControl container)
        {
            // Read before the control is cleared and handed to RetainTableFormat, so the context
            // works from the stored query rather than the new result.
            var savedQuery = DocumentQueryManager.GetQuery(query.ContentControlTitle);
            // Stays true unless the presentation is a report with a style, in which case the
            // report style's IsInteractive flag decides whether the control is locked again at the
            // end.
            var isInteractive = true;
            if (query.Presentation is ReportPresentationBase p && p.Style != null)
            {
                isInteractive = query.Report.Style.IsInteractive;
            }

            // Check if container is locked
            if (container.LockContents) container.LockContents = false;
                
            // One context carries state across all steps: the saved selection, the retained
            // format, and the NewTables list that InsertTable fills for data tables.
            InsertReportContext ctx = new InsertReportContext(Application, container);

            // Backed up before any text changes, because clearing and rewriting the control moves
            // the selection; RevertSelection below puts it back.
            ctx.BackupSelection(Application.Selection);
            // Passes the stored query to the context, and does so before the control's contents
            // are removed.
            ctx.RetainTableFormat(savedQuery);

            // Remove placeholder text before inserting report data
            WordCore.SetPlaceholderText(container, string.Empty);

            // First clear the content control
            container.Range.Text = "";

            // MUST be done after old data is removed and already updated with new
            PrepareReportParagraph(container);

            // Write out report
            ReportWriterWord writer = new ReportWriterWord(this, container, ctx);
            // A non-empty error replaces the whole report with WriteError's output; queryResult is
            // not written in that case.
            if (string.IsNullOrEmpty(error))
            {
                // The writer appends into the container through the IWordReport members, using ctx
                // as the shared context.
                writer.Write(query, queryResult);
            }
            else
            {
                // The error path still uses the same writer and context, so formatting and cleanup
                // below run for it too.
                writer.WriteError(query, error);
            }

            // Format
            ctx.ApplyTableFormat(query);
            // Runs after ApplyTableFormat so the context is released only once formatting is done.
            ctx.Cleanup();

            // Marks the generated range as already checked so Word does not flag spelling or
            // grammar in report data.
            container.Range.SpellingChecked = true;
            container.Range.GrammarChecked = true;
            // Restores the selection saved by BackupSelection before the report was written.
            ctx.RevertSelection(Application.Selection);
            // The lock was lifted earlier so text could be written; only non-interactive reports
            // are locked again.
            if(!isInteractive) container.LockContents = true;

            // Refresh events to keep them associated with the query
            WordEvents.UpdateSelection(container);
        }

        // USER UNION OF 4 CASES TO PREPARE PARAGRAPH
        // ENSURES PARAGRAPH FORMATTING DOES NOT CARRY OVER TO QUERY RESULT OR SUBSEQUENT PARAGRAPHS
        private static void PrepareReportParagraph(Word.ContentControl contentControl)
        {
            // Works on the first paragraph of the control. headerRange spans from that paragraph's
            // start to the control's start, and trailerRange from the control's end to the
            // paragraph's end.
            Word.Paragraph paragraph = contentControl.Range.Paragraphs[1];
            // Duplicates are taken so that SetRange on them leaves the paragraph's own range
            // unchanged.
            Word.Range headerRange = paragraph.Range.Duplicate, trailerRange = paragraph.Range.Duplicate;

            // Any text in this span lies before the control on the same paragraph.
            headerRange.SetRange(paragraph.Range.Start, contentControl.Range.Start);
            // This span normally ends with the paragraph mark, which is why trailerHasText needs
            // more than one character.
            trailerRange.SetRange(contentControl.Range.End, paragraph.Range.End);

            // Header has text?
            var headerHasText = !string.IsNullOrEmpty(headerRange.Text);

            // Trailer has text?
            var trailerHasText = trailerRange.Text.Length > 1;

            // Example: for a paragraph "Total: [control] units", the header "Total: " is non-empty
            // and the trailer " units" plus its mark is longer than 1, so both paragraph breaks
            // are inserted and the control ends up alone in its paragraph.
            if (headerHasText)
            {
                // Collapses to the point just before the control's start and breaks the paragraph
                // there, splitting the leading text off.
                headerRange.SetRange(contentControl.Range.Start - 1, contentControl.Range.Start - 1);
                headerRange.InsertParagraph();
            }

            if (trailerHasText)
            {
                // Collapses to the point just past the control's end and breaks there, so the
                // trailing text starts a new paragraph.
                trailerRange.SetRange(contentControl.Range.End + 1, contentControl.Range.End + 1);
                trailerRange.InsertParagraph();
            }
        }

        #endregion

        #region IWordReport Members

        /// <summary>
        /// Appends the text at the end of the control's range, then a paragraph mark. Word's
        /// InsertAfter extends the range to cover the new text.
        /// </summary>
        public void InsertParagraph(object sel, string text)
        {
            var range = ((Word.ContentControl)sel).Range;
            range.InsertAfter(text);
            range.InsertParagraphAfter();
        }

        /// <summary>
        /// Same as the overload above, but only the newly appended text gets the style.
        /// </summary>
        public void InsertParagraph(object sel, string text, string style)
        {
            var range = ((Word.ContentControl)sel).Range;

            // Example: if the range is 10..20 and text is "Title", start is 20 and, after
            // InsertAfter grows the range, end is 25, so only 20..25 is styled.
            int start = range.End;
            range.InsertAfter(text);
            int end = range.End;

            // Captured after the insert, so the range can be restored to 10..25 in the example
            // before the paragraph mark is added.
            int selStart = range.Start;
            int selEnd = range.End;

            range.SetRange(start, end);
            object objStyle = style;
            // Word's COM set_Style takes the style by reference as an object, hence the boxing
            // into objStyle.
            range.set_Style(ref objStyle);

            range.SetRange(selStart, selEnd);
            range.InsertParagraphAfter();
        }

        /// <summary>
        /// Builds a Word table from rows of values at the end of the control's range and returns it
        /// as object. Data tables are registered in the context for later formatting; total tables
        /// are styled at once.
        /// </summary>
        public object InsertTable(object sel, List<ColumnDefinition> outputColumns, WordTableType tableType, List<object[]> data, object context, bool hasTotal, bool isShowColumnHeadings, List<bool> columnHyperlinkBitFlags)
        {
            // So that the event handler doesn't get called!
            // Note we are restoring the IsEvents afterwards using the finally
            var previousIsEvents = WordEvents.IsEventsEnabled;
            // The finally block puts the events flag back even when conversion or hyperlink
            // creation throws.
            try
            {
                var range = ((Word.ContentControl)sel).Range;
                WordEvents.IsEventsEnabled = false;

                // The column count doubles as NumColumns for ConvertToTable, which is what splits
                // the flat text into rows.
                int length = outputColumns.Count;
                InsertReportContext ctx = (InsertReportContext)context;

                // A duplicate is used so that moving its bounds does not move the content
                // control's own range.
                Word.Range ra = range.Duplicate; // Keep selection

                // Each row becomes tab-separated text and rows are joined with tabs too, not line
                // breaks. Example: 2 columns, rows [a,b] and [c,d] give "a\tb\tc\td", and
                // NumColumns = 2 turns that into a 2x2 table. Null values become empty cells.
                var firstRowString = data.Select(row => string.Join("\t", row.Select(value => value == null ? string.Empty : value.ToString())));
                string strData = string.Join("\t", firstRowString);

                // rangeStart and rangeEnd bound exactly the inserted text, so the paragraph mark
                // added next stays out of the converted range.
                int rangeStart = ra.End;
                ra.InsertAfter(strData);
                int rangeEnd = ra.End;

                ra.InsertParagraphAfter();

                // For Table Based on Delimiter (Word 9)
                object objSep = Word.WdTableFieldSeparator.wdSeparateByTabs;
                object objFormat = length;

                ra.SetRange(rangeStart, rangeEnd);

                // Convert
                object behaviour = Word.WdDefaultTableBehavior.wdWord9TableBehavior;
                // Named arguments are used because ConvertToTable's COM parameters are optional
                // and passed by reference.
                var table = ra.ConvertToTable(Separator: ref objSep, NumColumns: ref objFormat, DefaultTableBehavior: ref behaviour);

                // Set table settings for header repeats
                WordCore.RepeatHeaderRowsPerPage(table, true);

                // Cell text that carries the "#NL#" marker gets real paragraph marks (^p); the
                // search is limited to the new table's range.
                Word.Find f = table.Range.Find;
                f.Text = "#NL#";
                f.Replacement.Text = "^p";
                object replaceType = Word.WdReplace.wdReplaceAll;
                f.Execute(Replace: ref replaceType);

                // Offset info
                WordTableRangeOffset offsetInfo = new WordTableRangeOffset(table.Range.Start, table.Range.End)
                {
                    Range = table.Range,
                    TableType = tableType,
                    HasTotal = hasTotal,
                    HasHeader = isShowColumnHeadings
                };

                // Only DataTable entries go into ctx.NewTables for ApplyTableFormat. Subtotal and
                // grand-total tables get the fixed style here, and any other table type gets
                // neither.
                switch (tableType)
                {
                    case WordTableType.DataTable:
                        {
                            ctx.NewTables.Add(new TableEntry { Table = table, OffsetInfo = offsetInfo });
                        }
                        break;
                    case WordTableType.GrandTotal:
                        {
                            object style = REPORT_TABLE_STYLE_GRANDTOTAL;
                            WordCore.SetTableStyle(table, style);
                        }
                        break;
                    case WordTableType.SubTotal:
                        {
                            object style = REPORT_TABLE_STYLE_SUBTOTAL;
                            WordCore.SetTableStyle(table, style);
                        }
                        break;
                }

                // Content controls based on the formula hyperlink
                List<int> columnIndexes = columnHyperlinkBitFlags.Select((b, i) => b ? i : -1).Where(i => i >= 0).ToList();
                // Hyperlinks are built only when the table's column count equals the flag count;
                // otherwise every column is left as plain text.
                if (table.Columns.Count == columnHyperlinkBitFlags.Count)
                {
                    // columnIndexes are zero-based, so Word's one-based columns need +1. Example:
                    // flags [false, true, true] give indexes [1, 2], which means Columns[2] and
                    // Columns[3].
                    foreach (int index in columnIndexes)
                    {
                        foreach (Word.Cell cell in table.Columns[index + 1].Cells)
                        {
                            // Each cell in a flagged column is parsed. Cells that do not match the
                            // hyperlink pattern keep their text; matching ones get a hyperlink
                            // with Url as the address and Label as the shown text.
                            HyperlinkData h = FormulaConstants.MatchHyperlink(cell.Range.Text);
                            if (!h.IsEmpty)
                            {
                                object text = h.Label;
                                object anchorname = h.Url;
                                WordCore.AddHyperlink(Application.ActiveDocument, cell.Range, anchorname, text);
                            }
                        }
                    }
                }

                // The finally block still restores the events flag after this return.
                return table;
            }
            finally
            {
                WordEvents.IsEventsEnabled = previousIsEvents;
            }
        }

        #endregion

        #region IRunQuery
        /// <summary>
        /// A new RunQuery bound to this add-in is returned on each call.
        /// </summary>
        public override RunQueryBase GetQueryRunner()
        {
            return new RunQuery(this);
        }
        #endregion

        #region Helpers - Protected

        /// <summary>
        /// Returns null when the given selection is not inside a content control.
        /// </summary>
        public override string GetControlText(object control)
        {
            var contentControl = WordCore.GetContentControlFromSelection(control);
            if (contentControl != null)
            {
                return WordCore.GetContentControlText(contentControl);
            }

            return null;
        }

        /// <summary>
        /// Writes the value into the control at the selection, then asks WordEvents to raise its
        /// value-changed notification for that control. Nothing happens when there is no control.
        /// </summary>
        public override void InsertLookupValue(ClientQuery query, object control, string value)
        {
            // Insert into existing content control
            var contentControl = WordCore.GetContentControlFromSelection(control);
            if (contentControl != null)
            {
                WordCore.SetContentValue(contentControl, value);
                WordEvents.RaiseValueChanged(contentControl);
            }
        }

        /// <summary>
        /// Existence is judged only by a content control whose title matches the name.
        /// </summary>
        public override bool ContentNameExists(string contentName)
        {
            return WordCore.GetContentControlByTitle(Application, contentName) != null;
        }

        /// <summary>
        /// Right-aligns one table column. columnIndex is zero-based and must be below the column
        /// count; Word's one-based index adds 1.
        /// </summary>
        public void FormatNumericColumn(object tableObject, int columnIndex)
        {
            try
            {
                // A negative index passes this check, but Columns[0] then throws, and the catch
                // below logs that.
                if (tableObject is Word.Table table && columnIndex < table.Columns.Count)
                {
                    var document = (Word._Document)table.Range.Document;
                    var app = document.Application;
                    // Alignment is applied through the selection, so the user's selection bounds
                    // are saved first and selected again afterwards.
                    object start = app.Selection.Range.Start;
                    object end = app.Selection.Range.End;

                    table.Columns[columnIndex + 1].Select();

                    app.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphRight;

                    document.Range(ref start, ref end).Select();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a report still completes when column formatting
                // fails.
                AtlasEventLog.Write("Failed to format numeric column", ex, EventLogEntryType.Error);
            }
        }
        #endregion

        private WordDocumentFactory DocumentFactory { get; set; }

        /// <summary>
        /// Called from FinishInitialization before OnStartup, so the Startup handler is attached
        /// before startup runs.
        /// </summary>
        private void InternalStartup()
        {
            Startup += OnAddinStartup;;
        }

        private WordEvents WordEvents { get; set; }

        /// <summary>
        /// Forwards the Startup event to the base class's parameterless OnAddinStartup.
        /// </summary>
        private void OnAddinStartup(object sender, EventArgs e)
        {
            OnAddinStartup();
        }

        #region Helpers - Overrides

        /// <summary>
        /// Runs the base initialization first, then creates the objects the rest of this class
        /// relies on.
        /// </summary>
        public override void OnAtlasInitialized()
        {
            base.OnAtlasInitialized();

            // CustomTaskPanes exists by now because InitializeControls creates it during
            // Initialize.
            DocumentFactory = new WordDocumentFactory(Application, CustomTaskPanes);
            DocumentFactory.Enable();

            // WordEvents must exist before any insert or refresh, since those read and set its
            // IsEventsEnabled flag.
            WordEvents = new WordEvents(Application);
            WordEvents.ValueChanged += OnValueChanged;
            WordEvents.SelectionChanged += OnSelectionChanged;
            WordEvents.ContentControlAdded += OnContentControlAdded;
            Application.DocumentOpen += OnWordDocumentOpened;
        }

        /// <summary>
        /// Maps Word's active document to the factory's wrapper. Any failure is logged and null is
        /// returned instead of throwing.
        /// </summary>
        public override IAddInDocument ActiveDocument
        {
            get
            {
                try
                {
                    return DocumentFactory.Find(WordCore.GetActiveDocument(Application));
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
            get { return HostAppType.Word; }
        }

        /// <summary>
        /// The document COM reference is released after its CustomXMLParts collection is read; the
        /// collection itself goes back to the caller.
        /// </summary>
        protected override CustomXMLParts GetActiveCustomXMLParts()
        {
            var document = Application.ActiveDocument;
            var customxmlparts = document.CustomXMLParts;
            Marshal.ReleaseComObject(document);

            return customxmlparts;
        }
        #endregion

        #region Refresh
        /// <summary>
        /// On refresh, the existing control's current text is written back into it. On first
        /// insert, the control is found or created and given "*" when empty.
        /// </summary>
        private void InsertRefreshLookup(ClientQuery query, bool isRefreshing)
        {
            // A refresh never creates a control: if none has the query's title, nothing is
            // written.
            if (isRefreshing)
            {
                var contentControl = WordCore.GetContentControlByTitle(Application, query.ContentControlTitle);
                if (contentControl != null)
                {
                    var value = WordCore.GetContentControlText(contentControl);
                    
                    InsertTextValue(contentControl, value);
                    Marshal.ReleaseComObject(contentControl);
                }
            }
            else
            {
                var contentControl = GetOrCreateContentControl(query);
                if (contentControl != null)
                {
                    var value = WordCore.GetContentControlText(contentControl);
                    // Gives a newly created, empty lookup control a visible "*".
                    if (string.IsNullOrEmpty(value)) value = "*";

                    InsertTextValue(contentControl, value);
                    Marshal.ReleaseComObject(contentControl);
                }
            }
        }

        /// <summary>
        /// Writes a formula result as text. A hyperlink-formatted value shows only its label, and
        /// the whole control range then becomes a hyperlink to its Url.
        /// </summary>
        private void InsertTextContent(ClientQuery query, bool isRefreshing, string value)
        {
            // Parse hyperlink if any
            HyperlinkData h = FormulaConstants.MatchHyperlink(value);
            if (!h.IsEmpty)
            {
                value = h.Label;
            }

            // Use content control of the name given
            Word.ContentControl container;
            // Refresh only updates an existing control with the query's title; otherwise a control
            // is found or created at the selection.
            if (isRefreshing)
            {
                container = WordCore.GetContentControlByTitle(Application, query.ContentControlTitle);
                if (container != null) InsertTextValue(container, value);
            }
            else
            {

                container = GetOrCreateContentControl(query);
                if (container != null) InsertTextValue(container, value);
            }

            // Set hyperlink
            if (!h.IsEmpty && container != null)
            {
                WordCore.AddHyperlink(Application.ActiveDocument, container.Range, h.Url, h.Label);
            }

            // The caller owns container here, whether it was found or created, so it is released
            // once after the hyperlink step.
            if (container != null) Marshal.ReleaseComObject(container);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Caches are rebuilt before OnDocumentOpened, so that step runs after they exist.
        /// </summary>
        private void OnWordDocumentOpened(Word.Document document)
        {
            UpdateDocumentCaches(document);

            OnDocumentOpened();
        }

        /// <summary>
        /// The caches the document's queries read are built again on the client service as the
        /// document opens; one that fails is logged and the others still run.
        /// </summary>
        private void UpdateDocumentCaches(Word.Document document)
        {
            // Only saved queries with a cache presentation are run, and only for schema. ToList
            // snapshots the set before the loop.
            foreach (var query in AddInQueryManager.GetSavedQueries().Where(q => q.Presentation is CachePresentation).ToList())
            {
                try
                {
                    Controller.RunCacheSchemaOnly(query);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(string.Format("Failed to initialize cache '{0}' on document open", query.ContentControlTitle), ex, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// The old and new values are not used; only controls with a non-blank title are passed on.
        /// </summary>
        private void OnValueChanged(Word.ContentControl content, string oldValue, string newValue)
        {
            if (content != null && !string.IsNullOrWhiteSpace(WordCore.GetContentControlTitle(content)))
            {
                OnValueChanged(content);
            }
        }

        /// <summary>
        /// Runs when a content control appears, such as by paste. Undo and redo are skipped so
        /// restored controls keep their titles.
        /// </summary>
        private void OnContentControlAdded(Word.ContentControl contentControl, bool inUndoRedo)
        {
            if (inUndoRedo) return;

            string newTitle = contentControl.Title;
            var originalQuery = DocumentQueryManager.GetQuery(newTitle);
            // Acts only when the new control's title already belongs to a stored query.
            if (originalQuery != null)
            {
                List<Word.ContentControl> controls = WordCore.GetContentControlList(Application);
                var allTitles = controls.Select(cc => cc.Title).ToList();
                // When more than one control now shares that title, the new control gets a unique
                // title and a clone of the query is saved under it. Each control then keeps its
                // own query.
                if (allTitles.Count(cc => cc.Equals(newTitle)) > 1)
                {
                    newTitle = WordCore.GenerateUniqueTitle(newTitle, allTitles);
                    contentControl.Title = newTitle;
                    var newQuery = originalQuery.Clone();
                    newQuery.ContentControlTitle = newTitle;
                    SaveQueryInDocument(newQuery);
                }
                // Only the controls from the title list are released; contentControl belongs to
                // the event source.
                controls.ForEach(cc => Marshal.ReleaseComObject(cc));
            }
        }
        #endregion

        #region Title Generation
        /// <summary>
        /// Chooses the base title for a new control. Balance and column formulas get field-based
        /// names, while reports and pivots get "AtlasReport". Any other formula or query type
        /// throws NotSupportedException.
        /// </summary>
        private string GenerateQueryTitlePrefix(ClientQuery query)
        {
            if (query.GetPresentationType() == typeof(FormulaPresentation))
            {
                if (query.Formula.Type == FormulaType.Balance)
                {
                    return GenerateBalanceTitlePrefix(query);
                }

                if (query.Formula.Type == FormulaType.Column)
                {
                    return GenerateColumnTitlePrefix(query);
                }

                throw new NotSupportedException("Unsupported formula type: " + query.Formula.Type);
            }

            if (query.GetPresentationType() == typeof(ReportPresentation) || query.GetPresentationType() == typeof(PivotPresentation))
            {
                return "AtlasReport";
            }

            throw new NotSupportedException("Unsupported query type: " + query.GetPresentationType());
        }

        /// <summary>
        /// Reads column references out of the formula text and maps each referenced index into the
        /// flattened column list from all master queries.
        /// </summary>
        private static string GenerateColumnTitlePrefix(ClientQuery query)
        {
            var columns = query.UnionQuery.MasterQueries.SelectMany(master => master.Columns).ToArray();

            // Repeated indexes are dropped, indexes past the column list are skipped, and only
            // field columns with a field count. Example: references to columns 0 and 2 whose
            // fields are Amount and Date give "Amount_Date".
            var fieldNames = Regex.Matches(query.Formula.Formula, FormulaConstants.COLUMN_REGEX_PATTERN)
                .Cast<Match>()
                .Select(m => int.Parse(m.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value))
                .Distinct()
                .Where(id => id < columns.Length)
                .Select(id => columns[id])
                .OfType<FieldColumn>()
                .Select(col => col.Field)
                .Where(field => field != null)
                .Select(field => field.Name)
                .ToArray();

            var prefix = string.Join("_", fieldNames);
            // Falls back when no referenced column yields a field name.
            if (string.IsNullOrEmpty(prefix)) prefix = "AtlasColumn";

            return prefix;
        }

        /// <summary>
        /// Builds the title from server-query fields across all master queries.
        /// </summary>
        private static string GenerateBalanceTitlePrefix(ClientQuery query)
        {
            var fields = query.UnionQuery.MasterQueries
                .SelectMany(master => master.ServerQueries.SelectMany(server => server.Fields))
                .ToArray();

            // Prefer an aggregated field
            var prefix = fields
                .Where(f => f.Aggregation != Aggregation.None)
                .Select(f => f.Name)
                .FirstOrDefault();

            // Reached when no field is aggregated, or when the first aggregated name is empty;
            // then the first field's name is used.
            if (string.IsNullOrEmpty(prefix)) prefix = fields.Select(field => field.Name).FirstOrDefault();
            // Used when there are no fields or the chosen name is empty.
            if (string.IsNullOrEmpty(prefix)) prefix = "AtlasBalance";

            return prefix;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns at most one query: the one stored under the title of the content control holding
        /// the selection.
        /// </summary>
        protected override List<ClientQuery> InternalGetQueriesAtSelection(object selection)
        {
            var queries = new List<ClientQuery>();

            var cc = WordCore.GetContentControlFromSelection(selection);
            if (cc != null)
            {
                var query = DocumentQueryManager.GetQuery(cc.Title);
                if (query != null) queries.Add(query);
            }

            return queries;
        }

        public override object GetActiveSelection()
        {
            return Application.Selection;
        }

        /// <summary>
        /// Sets context.Column to the output column at the selected table column's index. The
        /// column is left unchanged when the selection is outside a table or the index is outside
        /// OutputColumns.
        /// </summary>
        private static void BuildReportDrillDownContextValues(DrillDownContext context, ClientQuery query, object selection, ReportPresentation report)
        {
            // Determine the selected column for sorting
            var activeSelection = (Word.Selection)selection;
            var table = WordCore.GetTableAtSelection(activeSelection);
            if (table != null)
            {
                int tableIndex = WordCore.GetSelectedColumnIndex(activeSelection);
                if ((tableIndex >= 0) && (tableIndex < report.OutputColumns.Count))
                {
                    context.Column = report.OutputColumns[tableIndex];
                }
            }
        }

        /// <summary>
        /// Same as the overload below, dropping the flag that tells whether the control is new.
        /// </summary>
        private Word.ContentControl GetOrCreateContentControl(ClientQuery query)
        {
            GetOrCreateContentControl(query, out var contentControl);

            return contentControl;
        }

        /// <summary>
        /// Finds or creates the control for a query and writes the final title back to the query.
        /// Titles are made unique against all controls in the document.
        /// </summary>
        private bool GetOrCreateContentControl(ClientQuery query, out Word.ContentControl contentControl)
        {
            // A query without a title gets a prefix from GenerateQueryTitlePrefix, which throws
            // for unsupported query types.
            var title = string.IsNullOrEmpty(query.ContentControlTitle) ? GenerateQueryTitlePrefix(query) : query.ContentControlTitle;

            var selection = Application.Selection;
            var container = selection.ParentContentControl;
            var selRange = selection.Range;

            var contentControls = WordCore.GetContentControlList(Application);
            var allTitles = contentControls.Select(cc => cc.Title).ToList();

            string newTitle;
            // True only when the selection had no parent control. A parent that fails
            // IsContentControlWorking still gets a new control, but the flag stays false.
            var isNewControl = container == null;

            // Get existing or create new using selection
            if (container == null || !WordCore.IsContentControlWorking(container))
            {
                container = WordCore.AddContentControl(ref selRange);
                newTitle = WordCore.GenerateUniqueTitle(title, allTitles); 
                container.Title = newTitle;
            }
            else
            {
                newTitle = container.Title;
                
                // An existing control is renamed only when its title is shared with another
                // control.
                if (allTitles.Count(t => t.Equals(container.Title)) > 1)
                {
                    newTitle = WordCore.GenerateUniqueTitle(newTitle, allTitles);
                    container.Title = newTitle;
                }
            }

            WordCore.SetPlaceholderText(container, string.Empty);

            // selection, selRange and the title-list controls are released here; the container is
            // not, because callers release it after use.
            Marshal.ReleaseComObject(selection);
            Marshal.ReleaseComObject(selRange);
            if (contentControls != null)
            {
                contentControls.ForEach(cc => Marshal.ReleaseComObject(cc));
            }

            // Keeps the query's title equal to the control's title, so later refreshes find it
            // with GetContentControlByTitle.
            query.ContentControlTitle = newTitle;

            contentControl = container;

            return isNewControl;
        }

        private void InsertRefreshFormula(ClientQuery query, string value, bool isRefreshing)
        {
            // Insert the result in the word document
            InsertTextContent(query, isRefreshing, value);
        }

        /// <summary>
        /// Writes a report while Word's screen updating, pagination, live spelling and grammar
        /// checks, scroll bars and WordEvents are off.
        /// </summary>
        private void InsertRefreshReport(ClientQuery query, IQueryResult queryResult, string error, bool isRefreshing)
        {
            // Disable Word application stuff
            var screenUpdating = Application.ScreenUpdating;
            var pagination = Application.Options.Pagination;
            var grammar = Application.Options.CheckGrammarAsYouType;
            var spelling = Application.Options.CheckSpellingAsYouType;
            var editingEnabled = WordEvents.IsEventsEnabled;
            // The view type is saved as well and set back in the finally block.
            var viewType = Application.ActiveWindow.View.Type;
            var displayScrollBars = Application.DisplayScrollBars;

            WordEvents.IsEventsEnabled = false;
            Application.ScreenUpdating = false;
            Application.Options.Pagination = false;
            Application.Options.CheckGrammarAsYouType = false;
            Application.Options.CheckSpellingAsYouType = false;
            Application.DisplayScrollBars = false;
            // All saved settings are restored in the finally block even when writing the report
            // throws.
            try
            {
                // Insert the results in the word document
                if (isRefreshing)
                {
                    var contentControl = WordCore.GetContentControlByTitle(Application, query.ContentControlTitle);
                    if (contentControl != null)
                    {
                        InsertReportData(query, queryResult, error, contentControl);
                        Marshal.ReleaseComObject(contentControl);
                    }
                }
                else
                {
                    // OnInsertingNewQuery runs before InsertReportData reads the style, so a
                    // report placed in a new control is not locked afterwards.
                    if (GetOrCreateContentControl(query, out var contentControl))
                    {
                        OnInsertingNewQuery(query);
                    }

                    if (contentControl != null)
                    {
                        InsertReportData(query, queryResult, error, contentControl);
                        Marshal.ReleaseComObject(contentControl);
                    }
                }

            }
            finally
            {
                // Restore Word application stuff
                Application.ScreenUpdating = screenUpdating;
                Application.DisplayScrollBars = displayScrollBars;
                WordEvents.IsEventsEnabled = editingEnabled;
                Application.Options.CheckGrammarAsYouType = grammar;
                Application.Options.CheckSpellingAsYouType = spelling;
                Application.Options.Pagination = pagination;
                Application.ActiveWindow.View.Type = viewType;
            }
        }

        /// <summary>
        /// Forces a report style to interactive; queries without a report presentation or a style
        /// are left alone.
        /// </summary>
        private static void OnInsertingNewQuery(ClientQuery query)
        {
            if (query != null && query.Presentation is ReportPresentationBase && query.Report.Style != null)
            {
                query.Report.Style.IsInteractive = true;
            }
        }

        /// <summary>
        /// First writes the value as is. If Word throws, CRLF and then bare LF become spaces and
        /// the write is retried; a second failure propagates. Example: "a\r\nb" becomes "a b".
        /// </summary>
        private void InsertTextValue(Word.ContentControl container, string value)
        {
            try
            {
                container.Range.Text = value;
            }
            catch (Exception)
            {
                value = value.Replace(Environment.NewLine, FormulaNewLineReplacement).Replace("\n", FormulaNewLineReplacement); 
                container.Range.Text = value;
            }
        }

        /// <summary>
        /// Maps each saved cache query to a Cache data source whose name and title are both the
        /// query's control title.
        /// </summary>
        protected override Dictionary<DataSource, ClientQuery> CachedFormulas()
        {
            var cachedFormulas = AddInQueryManager.GetSavedQueries().ToList().Where(q => q.Presentation is CachePresentation).ToArray();
            return cachedFormulas
                .Select(c => new { Ds = DataSource.Create(DataSourceType.Cache, c.ContentControlTitle, c.ContentControlTitle, -1), Query = c })
                .ToDictionary(c => c.Ds, c => c.Query);
        }

        /// <summary>
        /// Always adds a new control at the selection, titled with a unique variant of the given
        /// title, and releases every COM object it used.
        /// </summary>
        public override void InsertField(string title)
        {
             List<Word.ContentControl> controls = WordCore.GetContentControlList(Application);
             List<string> allTitles = controls.Select(cc => cc.Title).ToList();

            // Get existing or create new
            var selection = Application.Selection;
            var selRange = selection.Range;
            var contentControl = WordCore.AddContentControl(ref selRange);
            WordCore.SetPlaceholderText(contentControl, string.Empty);

            string uniqueTitle = WordCore.GenerateUniqueTitle(title, allTitles);
            contentControl.Title = uniqueTitle;

            controls.ForEach(cc => Marshal.ReleaseComObject(cc));
            Marshal.ReleaseComObject(selection);
            Marshal.ReleaseComObject(selRange);
            Marshal.ReleaseComObject(contentControl);
        }

        /// <summary>
        /// "=" characters are stripped from the name, so "=Total" looks up "Total", and null
        /// becomes empty. A found control gets the text and a value-changed notification.
        /// </summary>
        public override void SetTextContent(string controlName, string text, bool isContextual)
        {
            using (var M = new ComManager())
            {
                controlName = (controlName ?? "").Replace("=", "");
                var contentControl = M.Add(WordCore.GetContentControlByTitle(Application, controlName));
                if (contentControl != null)
                {
                    WordCore.SetContentValue(contentControl, text);
                    WordEvents.RaiseValueChanged(contentControl);
                }
            }
        }

        /// <summary>
        /// The lookup key is a content control's title or a document parameter's name; any other
        /// selection passes an empty string.
        /// </summary>
        public override IList<ClientQuery> GetQueriesAffectedByValueChange(object selection)
        {
            string title = string.Empty;
            if (selection is Word.ContentControl)
            {
                title = ((Word.ContentControl)selection).Title;
            }
            else if (selection is DocumentParameter)
            {
                title = ((DocumentParameter)selection).Name;
            }

            return AddInQueryManager.GetQueriesReferingTo(title);
        }
        #endregion

        #region Drill Down
        /// <summary>
        /// Parents WPF windows to Word. Word 2003 uses the active window's handle; other versions
        /// use the process main window.
        /// </summary>
        protected override void SetWindowOwner(System.Windows.Window window)
        {
            try
            {
                var handle = IntPtr.Zero;
                if (DocumentFactory.GetOfficeVersion() == OfficeVersion.Word2003)
                {
                    handle = new IntPtr(Application.ActiveWindow.Hwnd);
                }
                else
                {
                    handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                }

                // With a zero handle the window gets no owner. Any exception is swallowed, so the
                // dialog still opens.
                if (!handle.Equals(IntPtr.Zero))
                {
                    var helper = new WindowInteropHelper(window);
                    helper.Owner = handle;
                }
            }
            catch
            {
                // Skip error if required.
                // Word does not run in a separate process, but its better to set the owner.
            }
        }
        #endregion

        #region Deprecated

        /// <summary>
        /// Report inserts and refreshes go to InsertRefreshReport.
        /// </summary>
        void IRunQuery.InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            InsertRefreshReport(query, result, error, isRefreshing);
        }

        /// <summary>
        /// Word has no chart output; this always throws.
        /// </summary>
        void IRunQuery.InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            throw new NotSupportedException("Charts not supported in Word");
        }

        void IRunQuery.InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
        {
            // When error is non-empty, the error text is written into the control in place of the
            // formula value.
            InsertRefreshFormula(query, string.IsNullOrEmpty(error) ? formula : error, isRefreshing);
        }

        void IRunQuery.InsertLookup(ClientQuery query, string error, bool isRefreshing)
        {
            InsertRefreshLookup(query, isRefreshing);
        }

        #endregion

        /// <summary>
        /// Lists titled content controls with their page. Untitled ones are dropped, and for a
        /// repeated title only the first control is kept.
        /// </summary>
        public override List<ControlEntry> GetDocumentControls()
        {
            var controlDetails = WordCore.GetContentControlList(Application)
                .Where(contentControl => !string.IsNullOrEmpty(contentControl.Title))
                .GroupBy(contentControl => contentControl.Title)
                .Select(grouped => grouped.First())
                .Select(contentControl => new ControlDetails(contentControl, GetContentPageNumber(contentControl)));
           
            return controlDetails
                .Select(details => new ControlEntry(details.PageLabel, details.Title) { Details = details })
                .ToList();
        }

        /// <summary>
        /// WordEvents is off while the page number of the control's range is read, and the saved
        /// flag is restored in the finally block.
        /// </summary>
        private int GetContentPageNumber(Word.ContentControl content)
        {
            var savedEvents = WordEvents.IsEventsEnabled;
            try
            {
                WordEvents.IsEventsEnabled = false;
                return content.Range.Information[Word.WdInformation.wdActiveEndPageNumber];
            }
            finally
            {
                WordEvents.IsEventsEnabled = savedEvents;
            }
        }

        /// <summary>
        /// Selects by the title stored in the entry's ControlDetails; entries without such details
        /// are ignored.
        /// </summary>
        public override void SelectControl(ControlEntry control)
        {
            if (control.Details is ControlDetails details)
            {
                var name = details.Title;
                WordCore.SelectContentControl(Application, name);
            }
        }

        public override void SelectControl(string controlName)
        {
            WordCore.SelectContentControl(Application, controlName);
        }

        /// <summary>
        /// Returns null when no content control is selected.
        /// </summary>
        public override ControlEntry GetSelectedControl()
        {
            var contentControl = WordCore.GetSelectedContentControl(Application);
            if(contentControl != null)
            {
                var details = new ControlDetails(contentControl, GetContentPageNumber(contentControl));
                return new ControlEntry(details.PageLabel, details.Title) { Details = details };
            }

            return null;
        }

        /// <summary>
        /// Builds the "Pick content" dialog. Pages are grouped by document page, tables are shown
        /// with previews, and other controls with their text. The reference the user picks is
        /// returned, or an empty string.
        /// </summary>
        public override string PickRange(string label)
        {
            var pages = new List<PageItem>();

            foreach (var pageContent in GetDocumentControls().GroupBy(content => content.DocumentPage))
            {
                var pageNumber = pageContent.Key;
                var contentItems = new List<ContentItem>();

                var page = new PageItem { Title = pageNumber };
                pages.Add(page);

                foreach (var queryContent in pageContent)
                {
                    var title = ((ControlDetails)queryContent.Details).Title;

                    var content = WordCore.GetContentControlByTitle(Application, title);
                    var table = WordCore.GetTableInContent(content);
                    if (table != null)
                    {
                        // A table is offered as "=title", and each column as "=title.heading",
                        // where the heading is the column's first cell.
                        var tableItem = new TableContentItem(title, "=" + title, null);

                        var dt = new System.Data.DataTable();
                        var columns = new List<TableColumnItem>();
                        for (int col = 1; col <= table.Columns.Count; col++)
                        {
                            var column = table.Columns[col];
                            var columnHeading = WordCore.GetTableCellText(column.Cells[1]);
                            // The preview skips the heading cell and takes at most five data cells
                            // per column.
                            var data = column.Cells.Cast<Word.Cell>().Skip(1).Select(cell => WordCore.GetTableCellText(cell)).Take(5).ToArray();
                            var columnItem = new TableColumnItem(columnHeading, "=" + title + "." + columnHeading, null);
                            columnItem.Data.AddRange(data);
                            columns.Add(columnItem);

                            dt.Columns.Add(new System.Data.DataColumn(columnHeading));

                            tableItem.Children.Add(columnItem);
                        }

                        // The preview row count comes from the first column, capped at five, and
                        // each row reads the same position from every column.
                        for (int row = 0; row < Math.Min(columns[0].Data.Count, 5); row++)
                        {
                            var dr = dt.NewRow();
                            dr.ItemArray = columns.Select(col => col.Data[row]).ToArray();
                            dt.Rows.Add(dr);
                        }

                        tableItem.SetData(dt);
                        contentItems.Add(tableItem);
                    }
                    else
                    {
                        var text = WordCore.GetRangeText(content.Range);
                        contentItems.Add(new TextContentItem(text, title, "=" + title, null));
                    }
                }
                // Bind
                page.Children.AddRange(contentItems);
            }

            // Parameters
            try
            {
                // Parameters form their own page, placed first, only when any exist. A failure is
                // logged and the other pages are still shown.
                var parameters = AddInQueryManager.GetParameters()
                    .Select(paramItem => new TextContentItem(((paramItem.Value ?? string.Empty).ToString()), paramItem.Name, "=" + paramItem.Name, null))
                    .ToArray();

                if (parameters.Any())
                {
                    var parameterPage = new PageItem { Title = "Parameters" };
                    parameterPage.Children.AddRange(parameters);
                    pages.Insert(0, parameterPage);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to retrieve parameters in Word document", ex, EventLogEntryType.Error);
            }
            

            var model = new PickControlViewModel(pages) { Title = "Pick content" };
            Controller.View.ShowPickControlDialog(model);

            return model.Result ?? string.Empty;
        }

        /// <summary>
        /// Builds the drill-down context for the selection. Returns null when the selection has
        /// neither a stored query nor a titled content control.
        /// </summary>
        public override DrillDownContext GetDrillDownContext(object selection)
        {
            var query = GetQueriesAtSelection(selection).FirstOrDefault();
            DrillDownContext context = null;
            if (query != null)
            {
                ReportColumn outputColumn = null;
                try
                {
                    // Determine the selected column for sorting
                    if (query.Presentation is ReportPresentation && WordCore.GetTableAtSelection(Application.Selection) != null)
                    {
                        int columnIndex = WordCore.GetSelectedColumnIndex(Application.Selection);
                        // The index counts visible output columns only. Example: A visible, B
                        // hidden and C visible with the selected table column at index 1 gives C.
                        var outputColumns = ((ReportPresentation)query.Report).OutputColumns.Where(col => col.IsVisible).ToList();
                        if (columnIndex >= 0 && columnIndex < outputColumns.Count)
                        {
                            outputColumn = outputColumns[columnIndex];
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure is logged at information level and the drill-down goes on with no
                    // column.
                    AtlasEventLog.Write("Failed to get selected report column for drill down", EventLogEntryType.Information);

                    outputColumn = null;
                }
                   
                context = new DrillDownContext
                {
                    Query = query,
                    Column = outputColumn
                };
            }
            else
            {
                // Chart/Lookup?
                var contentControl = WordCore.GetContentControlFromSelection(Application.Selection);
                if (contentControl != null)
                {
                    var name = WordCore.GetContentControlTitle(contentControl);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Without a query, the control's title becomes a name context, plus a
                        // dataview when a project is stored under that name.
                        var nameContext = new NameContext(name);

                        var project = DocumentQueryManager.GetProject(nameContext.Name);
                        if (project != null)
                        {
                            nameContext.ContextQueries.Add(new Dataview(project));
                        }

                        context = new DrillDownContext();
                        context.Names.Add(nameContext);
                    }
                }
            }

            return context;
        }

        #region New UI Actions

        /// <summary>
        /// Deleting with true removes the control together with its contents.
        /// </summary>
        public override void OnDeleteControl(string controlName)
        {
            var selectedControl = WordCore.GetContentControlByTitle(Application, controlName);

            if (selectedControl != null)
            {
                selectedControl.Delete( true );
            }
        }

        public override void RemoveUnusedQueries()
        {
            // The predicate is true when a content control with the given title exists in the
            // document.
            AddInQueryManager.RemoveUnusedQueries(name => WordCore.GetContentControlByTitle(Application, name) != null);
        }

        /// <summary>
        /// Does nothing when no control has the old title.
        /// </summary>
        public override void RenameControlName(string oldName, string newName)
        {
            var selectedControl = WordCore.GetContentControlByTitle(Application, oldName);

            if (selectedControl != null)
            {
                WordCore.SetContentControlTitle(selectedControl, newName);
            }
        }

        #endregion
    }
}
