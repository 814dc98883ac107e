namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;
	using System.Windows.Controls;

	using CyriRen.Atlas6.Controls.MVM.Common;

	/// <summary>
	/// Hosts a simple search navigation control.
	/// </summary>
	[ViewModelDataType(typeof(Navigation))]
	public partial class NavigationView : UserControl {
		/// <summary>
		/// Initializes a new instance of the <see cref="NavigationView"/> class.
		/// </summary>
		public NavigationView() {
			// Builds the markup-defined content. Named elements are available only after this
			// call.
			InitializeComponent();
		}
	}
}
