using System;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace CyriRen.Atlas6.AddIn.Outlook.ThisAddIn
{
	/// <summary>
	/// The add-in Outlook starts: its start hands Outlook and its task panes to the Atlas add-in
	/// (OutlookAddInSupport), whose ribbon it shows.
	/// </summary>
	[StartupObject(0)]
	public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
	{
		private void InternalStartup()
		{
			Startup += OnAddinStartup;
		}

		private void OnAddinStartup(object sender, EventArgs e)
		{
			_support.Initialize(Application, CustomTaskPanes);
		}

		protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			return _support.CreateRibbon();
		}
	}
}
