namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;
	using System.Windows.Controls;

	using CyriRen.Atlas6.Controls.MVM.Common;

	/// <summary>
	/// Interaction logic for ProgressView.xaml.
	/// </summary>
	[ViewModelDataType(typeof(ProgressViewModel))]
	public partial class ProgressView : UserControl {
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressView"/> class.
		/// </summary>
		public ProgressView() {
			// Builds the markup-defined content. Named elements are available only after this
			// call.
			InitializeComponent();
		}
	}
}
