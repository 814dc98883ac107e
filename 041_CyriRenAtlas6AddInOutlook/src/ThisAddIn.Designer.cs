namespace CyriRen.Atlas6.AddIn.Outlook.ThisAddIn
{
	public sealed partial class ThisAddIn
	{
		internal global::Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
		internal global::Microsoft.Office.Interop.Outlook.Application Application;

		private readonly global::Microsoft.Office.Tools.Outlook.ApplicationFactory _factory;

		private readonly global::CyriRen.Atlas6.AddIn.Outlook.OutlookAddInSupport _support;

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		public ThisAddIn(global::Microsoft.Office.Tools.Outlook.ApplicationFactory factory, global::System.IServiceProvider serviceProvider) :
				base(factory, serviceProvider, "AddIn", "ThisAddIn")
		{
			_factory = factory;
			_support = new global::CyriRen.Atlas6.AddIn.Outlook.OutlookAddInSupport(factory, serviceProvider);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void Initialize()
		{
			base.Initialize();
			this.Application = this.GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>(typeof(global::Microsoft.Office.Interop.Outlook.Application), "Application");
			this.CustomTaskPanes = _factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void FinishInitialization()
		{
			this.InternalStartup();
			this.OnStartup();
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override void OnShutdown()
		{
			this.CustomTaskPanes.Dispose();
			base.OnShutdown();
		}
	}
}
