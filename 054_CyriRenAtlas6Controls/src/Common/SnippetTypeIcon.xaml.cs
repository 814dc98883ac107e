namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;

	/// <summary>
	/// A visual representation of a snippet group.
	/// </summary>
	public partial class SnippetTypeIcon : System.Windows.Controls.ContentControl {
		/// <summary>
		/// Makes the control look up a theme style keyed on SnippetTypeIcon instead of the
		/// ContentControl style.
		/// </summary>
		static SnippetTypeIcon() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SnippetTypeIcon), new FrameworkPropertyMetadata(typeof(SnippetTypeIcon)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SnippetTypeIcon"/> class.
		/// </summary>
		public SnippetTypeIcon() {
			InitializeComponent();
		}
	}
}
