using Microsoft.Office.Tools;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace CyriRen.Atlas6.AddIn.Outlook
{
	/// <summary>
	/// What the Outlook host hands the add-in in Initialize, and the mail windows it tracks.
	/// </summary>
	public partial class OutlookAddInSupport
	{
		private CustomTaskPaneCollection _taskPanes;

		public Application Application { get; private set; }

		private OutlookDocumentFactory DocumentFactory { get; set; }
	}
}
