/*
 * Adapts the add-in base to Outlook mail compose windows by writing query output into the message
 * body through Word's object model. Initialize stores the Outlook application and task panes,
 * registers this instance as the global add-in and starts it. OnAtlasInitialized must then run
 * before enabling or disabling, because it creates the document factory those calls use. The
 * explicit IRunQuery members route reports, formula values and errors to the Word editor of the
 * active inspector. Refresh, charts and lookups throw, and most control and selection queries
 * return empty lists, null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Outlook.ThisAddIn;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using AddInBase = CyriRen.Atlas6.AddIn.Base.AddInBase;

namespace CyriRen.Atlas6.AddIn.Outlook
{
	public partial class OutlookAddInSupport : AddInBase, IWordReport, IRunQuery
	{
		public OutlookAddInSupport(Factory factory, IServiceProvider serviceProvider)
			: base(factory, serviceProvider)
		{
			IsSupportSaveQuery = false;
		}

		public void Initialize(Application application, CustomTaskPaneCollection taskPanes)
		{
			Application = application;
			_taskPanes = taskPanes;
			// The static global is set before OnAddinStartup, so startup code and the static
			// InsertText can reach this instance through ThisAddIn.Globals.ThisAddIn.
			ThisAddIn.Globals.ThisAddIn = this;
			OnAddinStartup();
		}

		public override void OnAtlasInitialized()
		{
			base.OnAtlasInitialized();
			// DocumentFactory is created here, not in Initialize; OnAtlasEnabled and
			// OnAtlasDisabled dereference it, so they rely on this having run first.
			DocumentFactory = new OutlookDocumentFactory(Application, _taskPanes);
		}

		public override void OnAtlasEnabled()
		{
			base.OnAtlasEnabled();

			DocumentFactory.Enable();
		}

		public override void OnAtlasDisabled()
		{
			base.OnAtlasDisabled();

			DocumentFactory.Disable();
		}

		public override IAddInDocument ActiveDocument
		{
			get
			{
				try
				{
					// The factory is looked up by the active inspector; if the lookup throws, the
					// failure is logged and null is returned, so callers must handle null.
					return DocumentFactory.Find(Application.ActiveInspector());
				}
				catch (Exception exception)
				{
					AtlasEventLog.Write("Failed to get ActiveDocument", exception, System.Diagnostics.EventLogEntryType.Error);
					return null;
				}
			}
		}

		public override HostAppType HostApplicationType
		{
			get { return HostAppType.Outlook; }
		}

		private void InsertRefreshReport(ClientQuery query, IQueryResult queryResult, string error, bool isRefresh)
		{
			if (isRefresh)
			{
				// The refresh check comes before any document access, so a refresh request never
				// touches the message body.
				throw new NotSupportedException("Outlook does not support refresh");
			}

			var inspector = ThisAddIn.Globals.ThisAddIn.Application.ActiveInspector();
			// The inspector's Word editor gives the Word application, whose current selection
			// range is where the report is written; unlike InsertText, no exception here is
			// caught.
			var doc = (Microsoft.Office.Interop.Word._Document)inspector.WordEditor;
			var wordApplication = doc.Application;
			var selection = wordApplication.Selection;

			var reportWord = new ReportWriterWord(this, selection.Range, null);

			// A null or empty error means the query succeeded; otherwise only the error text is
			// written for that query.
			if (string.IsNullOrEmpty(error))
			{
				reportWord.Write(query, queryResult);
				return;
			}
			reportWord.WriteError(query, error);
		}

		private void InsertFormulaValue(ClientQuery query, string value, bool isRefresh)
		{
			if (isRefresh)
			{
				throw new NotSupportedException("Outlook does not support refresh");
			}
			InsertText(value);
		}

		private static void InsertText(string value)
		{
			try
			{
				var inspector = ThisAddIn.Globals.ThisAddIn.Application.ActiveInspector();
				var doc = (Microsoft.Office.Interop.Word._Document)inspector.WordEditor;
				var wordApplication = doc.Application;
				var selection = wordApplication.Selection;
				// Word's Selection.InsertAfter extends the selection to cover the inserted text.
				selection.InsertAfter(value);
			}
			catch (Exception exception)
			{
				// Failures are logged and swallowed, so callers get no sign that nothing was
				// inserted.
				AtlasEventLog.Write(exception);
			}
		}


		public Microsoft.Office.Core.IRibbonExtensibility CreateRibbon()
		{
			return CreateRibbonExtensibilityObject();
		}

		public override bool IsShowRibbon(string ribbonId)
		{
			// The ribbon appears only for the mail compose ribbon id, by exact ordinal match.
			return ribbonId.Equals("Microsoft.Outlook.Mail.Compose");
		}

		protected override List<ClientQuery> InternalGetQueriesAtSelection(object selection)
		{
			return new List<ClientQuery>();
		}

		public override object GetActiveSelection()
		{
			return null;
		}

		public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
		{
			return new ResolveControlResult{ IsResolved = false};
		}

		protected override Dictionary<DataSource, ClientQuery> CachedFormulas()
		{
			return new Dictionary<DataSource, ClientQuery>();
		}

		protected override Microsoft.Office.Core.CustomXMLParts GetActiveCustomXMLParts()
		{
			return null;
		}

		public override IList<ClientQuery> GetQueriesAffectedByValueChange(object selection)
		{
			throw new NotSupportedException("Outlook does not support refresh. Hence, this method is not supported");
		}

		public override bool ContentNameExists(string contentName)
		{
			return false;
		}

		public void InsertParagraph(object selection, string text)
		{
			// The selection must be a Word Range; InsertAfter grows the range over the new text,
			// and then a paragraph mark is appended.
			var range = (Microsoft.Office.Interop.Word.Range)selection;
			range.InsertAfter(text);
			range.InsertParagraphAfter();
		}

		public void InsertParagraph(object selection, string text, string style)
		{
			var range = (Microsoft.Office.Interop.Word.Range)selection;

			// Only the new text is styled: a range of 5..10 gets "Title" appended, giving start
			// 10, end 15 and a saved span of 5..15; the style is applied to 10..15, then the range
			// is restored to 5..15 before the paragraph mark.
			var start = range.End;
			range.InsertAfter(text);
			var end = range.End;
			var selectionStart = range.Start;
			var selectionEnd = range.End;
			range.SetRange(start, end);
			range.Style = style;
			range.SetRange(selectionStart, selectionEnd);
			range.InsertParagraphAfter();
		}

		public override RunQueryBase GetQueryRunner()
		{
			return new RunQuery(this);
		}

		public override string GetControlText(object control)
		{
			return null;
		}

		public override void InsertLookupValue(ClientQuery query, object control, string value)
		{
			// Unlike the IRunQuery members, this throws a plain Exception rather than
			// NotSupportedException.
			throw new Exception("Lookup not supported in Outlook");
		}

		void IRunQuery.InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
		{
			InsertRefreshReport(query, result, error, isRefreshing);
		}

		void IRunQuery.InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
		{
			throw new NotSupportedException("Charts not supported in Outlook");
		}

		void IRunQuery.InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
		{
			// When an error is present, its text is inserted in place of the formula value.
			InsertFormulaValue(query, string.IsNullOrEmpty(error) ? formula : error, isRefreshing);
		}

		void IRunQuery.InsertLookup(ClientQuery query, string error, bool isRefreshing)
		{
			throw new NotSupportedException("Lookups not supported in Outlook");
		}

		public override List<ControlEntry> GetDocumentControls()
		{
			return new List<ControlEntry>();
		}

		public override void SelectControl(ControlEntry control)
		{
			
		}

		public override void SelectControl(string controlName)
		{
			
		}

		public override ControlEntry GetSelectedControl()
		{
			return null;
		}

		public override void RenameControlName(string oldName, string newName)
		{
			
		}

		public void FormatNumericColumn(object tableObject, int columnIndex)
		{
			try
			{
				var table = tableObject as Microsoft.Office.Interop.Word.Table;
				// columnIndex is zero-based, but Word columns start at 1, hence the +1 below; the
				// bound check keeps columnIndex + 1 no higher than Count.
				if (table != null && columnIndex < table.Columns.Count)
				{
					var wordDocument = table.Range.Document;
					var wordApplication = wordDocument.Application;
					// The user's selection is saved first, because right-aligning works by
					// selecting the column, and the saved span is reselected afterwards.
					object start = wordApplication.Selection.Range.Start;
					object end = wordApplication.Selection.Range.End;
					table.Columns[columnIndex + 1].Select();
					wordApplication.Selection.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphRight;
					wordDocument.Range(ref start, ref end).Select();
				}
			}
			catch (Exception exception)
			{
				AtlasEventLog.Write("Failed to format numeric column", exception, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		public object InsertTable(object selection, List<ColumnDefinition> outputColumns, WordTableType tableType, List<object[]> data, object context, bool hasTotal, bool isShowColumnHeadings, List<bool> columnHyperlinkBitFlags)
		{
			var columnCount = outputColumns.Count;

			var range = (Microsoft.Office.Interop.Word.Range)selection;
            // The end is captured before the paragraph mark is added, so the table text goes at
            // the original end, ahead of the mark that separates the table from what follows.
            var currentEnd = range.End;
            range.InsertParagraphAfter();


            var tableTextRange = range.Duplicate;
            // Every cell of every row is joined by tabs into one string with no row breaks, and
            // nulls become empty strings; ConvertToTable then wraps the cells by column count. For
            // two columns, rows [a,b] and [c,null] become "a\tb\tc\t", a 2x2 table whose last cell
            // is empty.
            var tableText = string.Join("\t", data.Select(row => string.Join("\t", row.Select(value => value == null ? string.Empty : value.ToString()))));
            tableTextRange.SetRange(currentEnd, currentEnd);
            tableTextRange.InsertAfter(tableText);

            object delimiter = Microsoft.Office.Interop.Word.WdTableFieldSeparator.wdSeparateByTabs;
			object numColumns = columnCount;

			Microsoft.Office.Interop.Word.Table table;

			object missingObjectType = Type.Missing;
            // Only the tab separator and the column count are given; every other optional argument
            // is Type.Missing.
            table = tableTextRange.ConvertToTable(ref delimiter, missingObjectType,
                ref numColumns, missingObjectType,
                missingObjectType, missingObjectType, missingObjectType,
                missingObjectType, missingObjectType, missingObjectType
                , missingObjectType, missingObjectType, missingObjectType,
                missingObjectType, missingObjectType, missingObjectType);

            // After conversion, "#NL#" markers in cell text are replaced with paragraph marks, so
            // line breaks inside values are added only once the cells exist.
            Microsoft.Office.Interop.Word.Find findObject = table.Range.Find;
            findObject.Text = "#NL#";
            findObject.Replacement.Text = "^p";

            object replacement = Microsoft.Office.Interop.Word.WdReplace.wdReplaceAll;
            findObject.Execute(Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, ref replacement,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            var wordTo = new WordTableRangeOffset(table.Range.Start, table.Range.End);
            wordTo.Range = table.Range;
            wordTo.TableType = tableType;

            var wordDocObject = Application.ActiveInspector().WordEditor;
            // The flags are turned into zero-based indexes of true entries: [false,true,true]
            // gives [1,2], which are Word columns 2 and 3.
            var hyperlinkBitFlag = columnHyperlinkBitFlags.Select((b, i) => b ? i : -1).Where(i => i >= 0).ToList();
            // Hyperlinks are added only when the flag count equals the table's column count;
            // otherwise no cell is linked.
            if (table.Columns.Count == columnHyperlinkBitFlags.Count)
            {
                foreach (var i in hyperlinkBitFlag)
                {
                    foreach (Microsoft.Office.Interop.Word.Cell cell in table.Columns[i+1].Cells)
                    {
                        // Each cell's text is matched against the hyperlink pattern, and a match
                        // turns the whole cell range into a link that shows its label.
                        var hyperlinkData = FormulaConstants.MatchHyperlink(cell.Range.Text);
                        if (!hyperlinkData.IsEmpty)
                        {
                            object text = hyperlinkData.Label;
                            object url = hyperlinkData.Url;
                            wordDocObject.Hyperlinks.Add(cell.Range, ref url, TextToDisplay: ref text);
                        }
                    }
                }
            }

            // Table types other than these three keep Word's default table style.
            switch (tableType)
            {
                case WordTableType.DataTable: //normal table
                    object styleName = Microsoft.Office.Interop.Word.WdBuiltinStyle.wdStyleTableMediumShading1Accent1;
                    table.set_Style(ref styleName);
                    break;
                case WordTableType.SubTotal: //Jump Number
                case WordTableType.GrandTotal: //Jump Percent Change
                    styleName = "Plain Table 2";
                    table.set_Style(ref styleName);
                    break;
            }
            
			// The Word Table is returned as an object so callers can pass it to methods such as
			// FormatNumericColumn.
			return table;
		}


	}
}
