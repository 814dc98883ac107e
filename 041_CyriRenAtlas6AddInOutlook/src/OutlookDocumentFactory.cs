using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;

namespace CyriRen.Atlas6.AddIn.Outlook
{
	/// <summary>
	/// Keeps one wrapper, with its task panes, per mail window (inspector) Outlook opens.
	/// </summary>
	public class OutlookDocumentFactory : DocumentFactoryBase<Inspector, OutlookDocumentWrapper>
	{
		private Application Application { get; set; }
		private CustomTaskPaneCollection CustomTaskPanes { get; set; }

		public OutlookDocumentFactory(Application application, CustomTaskPaneCollection customTaskPanes)
		{
			Application = application;
			CustomTaskPanes = customTaskPanes;
		}

		protected override string ApplicationVersion
		{
			get { return Application.Version; }
		}

		/// <summary>Tracks the mail windows already open and those Outlook opens from now on.</summary>
		public override void Enable()
		{
			foreach (Inspector inspector in Application.Inspectors)
			{
				OnNewInspector(inspector);
			}
			Application.Inspectors.NewInspector += OnNewInspector;
		}

		public override void Disable()
		{
			Application.Inspectors.NewInspector -= OnNewInspector;
			CloseAndDisposeDocuments();
		}

		private void OnNewInspector(Inspector inspector)
		{
			Add(inspector, new OutlookDocumentWrapper(inspector, CustomTaskPanes));
		}
	}

	/// <summary>A mail window and its task panes, which Outlook shows in that window.</summary>
	public class OutlookDocumentWrapper : DocumentWrapperBase
	{
		private Inspector Inspector { get; set; }

		public OutlookDocumentWrapper(Inspector inspector, CustomTaskPaneCollection customTaskPanes) : base(customTaskPanes)
		{
			Inspector = inspector;
		}

		protected override object GetPaneWindow()
		{
			return Inspector;
		}
	}
}
