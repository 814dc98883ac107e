/*
 * Turns Word application and content control events into three events: a control's text changed on
 * exit, the selection moved into or out of a control, and a control was added. Content control
 * handlers are attached only to the active document and are moved there whenever a window
 * activates. _selectionValue holds the control text recorded on entry, so exit can report both old
 * and new text. IsEventsEnabled suppresses ValueChanged and SelectionChanged, but not
 * ContentControlAdded.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using CyriRen.Atlas6.Common;
using Microsoft.Office.Interop.Word;
using CyriRen.Atlas6.AddIn.Base;
using Window = System.Windows.Window;
using System;
using Application = Microsoft.Office.Interop.Word.Application;

namespace CyriRen.Atlas6.AddIn.Word
{
	public delegate void ContentControlValueChangedHandler(ContentControl content, string oldValue, string newValue);
	public delegate void DocumentSelectionChangedHandler(ContentControl content);
	public delegate void ContentControlAddedHandler(ContentControl content, bool inUndoRedo);

	public partial class WordEvents
	{
		/// <summary>
		/// Cleared and refilled from Application.Documents on each open or new document.
		/// </summary>
		private readonly List<Document> _openDocuments;
		private string _selectionValue;

		private Application Application { get; set; }

		public event ContentControlValueChangedHandler ValueChanged;
		public event DocumentSelectionChangedHandler SelectionChanged;
		public event ContentControlAddedHandler ContentControlAdded;

		public bool IsEventsEnabled { get; set; }

		/// <summary>
		/// The document whose content control handlers are currently attached; null until one is
		/// active.
		/// </summary>
		private Document _eventsDocument;

		public WordEvents(Application application)
		{
			Application = application;
			_openDocuments = new List<Document>();
			IsEventsEnabled = true;
			Application.DocumentOpen += OnDocumentOpened;
			Application.NewDocument += OnDocumentCreated;
			Application.WindowActivate += (document, window) => OnDocumentActivated(document);
			Application.WindowSelectionChange += WindowSelectionChanged;
			UpdateOpenDocuments();
			UpdateDocumentEvents();
		}

		/// <summary>
		/// Moves the content control events to the active document: the controls of the document
		/// last handled no longer raise them.
		/// </summary>
		private void UpdateDocumentEvents()
		{
			var document = Application.ActiveDocument;
			// For the same document, this returns early so handlers are not attached twice and the
			// stored value is kept.
			if (document == _eventsDocument) return;
			if (_eventsDocument != null)
			{
				_eventsDocument.ContentControlOnEnter -= OnEnterContentControl;
				_eventsDocument.ContentControlOnExit -= OnExitContentControl;
				_eventsDocument.ContentControlAfterAdd -= OnContentControlAdded;
			}
			_eventsDocument = document;
			if (document != null)
			{
				document.ContentControlOnEnter += OnEnterContentControl;
				document.ContentControlOnExit += OnExitContentControl;
				document.ContentControlAfterAdd += OnContentControlAdded;
			}
			// Re-reads the baseline from the new selection, so text from the previous document is
			// never compared with this one's.
			ResetSelectionValue();
		}

		private void WindowSelectionChanged(Selection sel)
		{
			// The parent control is reported only when the selection is inside a control and
			// touches a table; any other selection reports null.
			if (sel.ParentContentControl != null && sel.Tables.Count > 0)
			{
				RaiseSelectionChanged(sel.ParentContentControl);
			}
			else
				RaiseSelectionChanged(null);
		}

		private void UpdateOpenDocuments()
		{
			// The Contains check keeps a document from being listed twice in one refill.
			_openDocuments.Clear();
			foreach (Document document in Application.Documents)
				if (!_openDocuments.Contains(document))
					_openDocuments.Add(document);
		}

		private void OnContentControlAdded(ContentControl contentControl, bool inundoredo)
        {
			if (ContentControlAdded != null)
				ContentControlAdded(contentControl, inundoredo);
		}

		/// <summary>
		/// Stores the text of the control holding the selection, or an empty string when there is
		/// none. Errors are written to the console and also leave it empty.
		/// </summary>
		private void ResetSelectionValue()
		{
			try
			{
				if (Application.Selection != null)
				{
					var contentControl = Application.Selection.ParentContentControl;
					if (contentControl != null)
						_selectionValue = contentControl.Range.Text;
					else
						_selectionValue = string.Empty;
				}
				else
					_selectionValue = string.Empty;
			}
			catch (Exception ex)
			{
				_selectionValue = string.Empty;
				Console.WriteLine(ex);
			}
		}

		private void OnExitContentControl(ContentControl contentControl, ref bool cancel)
		{
			RaiseValueChanged(contentControl);
		}

		/// <summary>
		/// Compares against the text stored on entry: entering with "10" and leaving with "12"
		/// raises (control, "10", "12"). The stored value is updated even when nothing is raised,
		/// so a second call without an edit raises nothing.
		/// </summary>
		public void RaiseValueChanged(ContentControl contentControl)
		{
			var newValue = contentControl.Range.Text ?? string.Empty;
			if (!newValue.Equals(_selectionValue) &&
				IsEventsEnabled &&
				ValueChanged != null)
				ValueChanged(contentControl, _selectionValue, newValue);
			
			_selectionValue = newValue;
		}

		private void OnEnterContentControl(ContentControl contentControl)
		{
			_selectionValue = contentControl.Range.Text;
			RaiseSelectionChanged(contentControl);
		}

		private void RaiseSelectionChanged(ContentControl contentControl)
		{
			if (IsEventsEnabled && SelectionChanged != null)
				SelectionChanged(contentControl);
		}

		/// <summary>
		/// Records the control's current text as the baseline, so the next exit compares against
		/// it.
		/// </summary>
		public void UpdateSelection(ContentControl contentControl)
		{
			_selectionValue = contentControl.Range.Text;
		}

		private void OnDocumentOpened(Document document)
		{
			UpdateOpenDocuments();
		}

		private void OnDocumentCreated(Document document)
		{
			UpdateOpenDocuments();
		}

		private void OnDocumentActivated(Document document)
		{
			UpdateDocumentEvents();
		}
	}
}
