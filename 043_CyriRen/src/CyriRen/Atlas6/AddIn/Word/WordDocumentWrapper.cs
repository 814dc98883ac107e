/*
 * Per-document wrapper that the factory creates for each Word document; it stores the document and
 * passes the shared task pane collection to DocumentWrapperBase.
 */
using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Interop.Word;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Application = Microsoft.Office.Interop.Word.Application;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.AddIn.Word
{
	public class WordDocumentWrapper : DocumentWrapperBase
	{

		private Document Document { get; set; }

		public WordDocumentWrapper(Document document, CustomTaskPaneCollection customTaskPanes) : base(customTaskPanes)
		{
			Document = document;

        }
    }
}
