namespace CyriRen.Atlas6.AddIn.Outlook.ThisAddIn
{
	/// <summary>
	/// The add-in's global object: the Outlook add-in support the host started (Initialize).
	/// </summary>
	internal sealed class Globals
	{
		private Globals()
		{
		}

		internal static OutlookAddInSupport ThisAddIn { get; set; }
	}
}
