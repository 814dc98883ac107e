namespace CyriRen.Atlas6.Controls.DocumentProperties.Navigation {
	using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation;

	/// <summary>
	/// Interaction logic for DocumentNavigationView.xaml.
	/// </summary>
	[ViewModelDataType(typeof(DocumentNavigationViewModel))]
	public partial class DocumentNavigationView {
		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentNavigationView"/> class.
		/// </summary>
		public DocumentNavigationView() {
			// Builds the markup-defined content. This must run before any named element is used.
			InitializeComponent();
		}
	}
}
