/*
 * Keeps one WordDocumentWrapper per Word document in the base class's document map, each sharing
 * the add-in's task pane collection. Enable wraps the documents already open, then subscribes to
 * open, new-document, window-activate and close notifications. Disable unsubscribes and closes and
 * disposes the wrappers. When a tracked document closes, its panes are removed before its wrapper
 * is dropped. In MDI mode, a document or window change hides every custom task pane.
 */
using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Tools;
using System;

namespace CyriRen.Atlas6.AddIn.Word
{
	public class WordDocumentFactory : DocumentFactoryBase<Microsoft.Office.Interop.Word.Document, WordDocumentWrapper>
	{
		private CustomTaskPaneCollection CustomTaskPanes { get; set; }
		private Microsoft.Office.Interop.Word.Application Application { get; set; }

		public WordDocumentFactory(Microsoft.Office.Interop.Word.Application application, CustomTaskPaneCollection customTaskPanes)
		{
			CustomTaskPanes = customTaskPanes;
			Application = application;
		}

		/// <summary>
		/// True only for Word 2007 or 2010 with ShowWindowsInTaskbar off. Word 2013 and any other
		/// version give false.
		/// </summary>
		private bool IsMDI
		{
			get
			{
				switch (GetOfficeVersion())
				{
					case OfficeVersion.Word2007:
						{
							return !Application.ShowWindowsInTaskbar;
						}
					case OfficeVersion.Word2010:
						{
							return !Application.ShowWindowsInTaskbar;
						}
					case OfficeVersion.Word2013:
						{
							return false;
						}
				}
				return false;
			}
		}

		private void OnWindowActivate(Microsoft.Office.Interop.Word.Document document, Microsoft.Office.Interop.Word.Window window)
		{
			OnActiveDocumentChanged();
		}

		private void OnDocumentClosed(object sender, DocumentClosedEventArgs args)
		{
			// Only documents that have a wrapper are cleaned up; a close for an untracked document
			// is ignored.
			WordDocumentWrapper wrapper = Find(args.Document);
			if (wrapper != null)
			{
				wrapper.RemovePanes();
				Remove(args.Document);
			}
		}

		private void OnDocumentOpen(Microsoft.Office.Interop.Word.Document document)
		{
			Add(document, new WordDocumentWrapper(document, CustomTaskPanes));
			OnActiveDocumentChanged();
		}

		private void OnNewDocument(Microsoft.Office.Interop.Word.Document document)
		{
			Add(document, new WordDocumentWrapper(document, CustomTaskPanes));
			OnActiveDocumentChanged();
		}

		private DocumentClosedMonitor ClosedMonitor { get; set; }

		/// <summary>
		/// Tracks the documents already open and those Word opens or makes from now on.
		/// </summary>
		public override void Enable()
		{
			// Documents open before Enable get their wrappers here, since DocumentOpen and
			// NewDocument fire only for later ones.
			foreach (Microsoft.Office.Interop.Word.Document document in Application.Documents)
			{
				Add(document, new WordDocumentWrapper(document, CustomTaskPanes));
			}
			Application.DocumentOpen += OnDocumentOpen;
			Application.NewDocument += OnNewDocument;
			Application.WindowActivate += OnWindowActivate;
			ClosedMonitor = new DocumentClosedMonitor(Application);
			ClosedMonitor.DocumentClosed += OnDocumentClosed;
		}

		public override void Disable()
		{
			Application.DocumentOpen -= OnDocumentOpen;
			Application.NewDocument -= OnNewDocument;
			Application.WindowActivate -= OnWindowActivate;
			// ClosedMonitor is null if Disable runs before Enable.
			if (ClosedMonitor != null) ClosedMonitor.DocumentClosed -= OnDocumentClosed;
			CloseAndDisposeDocuments();
		}

		protected override string ApplicationVersion
        {
			get { return Application.Version; }
        }

        private void OnActiveDocumentChanged()
		{
			// Hides every pane in the shared collection, not only those of the active document.
			// Outside MDI mode this method does nothing.
			if (IsMDI)
			{
				foreach (var pane in CustomTaskPanes)
					pane.Visible = false;
				return;
			}
		}
	}
}
