namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// Displays a header on top of a pane containing the pane caption.
	/// </summary>
	public partial class PaneHeaderView : System.Windows.Controls.Control {
		/// <summary>
		/// Backing property for the back navigation command.
		/// </summary>
		public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(PaneHeaderView), new PropertyMetadata());

		/// <summary>
		/// Backing property for the pane caption.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(PaneHeaderView), new PropertyMetadata());

		/// <summary>
		/// Backing property for the next navigation command.
		/// </summary>
		public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(PaneHeaderView), new PropertyMetadata());

		/// <summary>
		/// Initializes a new instance of the <see cref="PaneHeaderView"/> class.
		/// </summary>
		public PaneHeaderView() {
			// Loads the markup half of this partial class. The back and next commands are ordinary
			// dependency properties set after construction.
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the command bound to the 'back' button of the header. Supressed if this property is not set.
		/// </summary>
		public ICommand BackCommand {
			// Null until set, since the registration gives no default value.
			get { return (ICommand)GetValue(BackCommandProperty); }
			set { SetValue(BackCommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the header caption for the pane this view is bound to.
		/// </summary>
		public string Header {
			// Null until set. The caption comes only from this property.
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets the command bound to the 'next' button of the header. Supressed if this property is not set.
		/// </summary>
		public ICommand NextCommand {
			// Null until set, since the registration gives no default value.
			get { return (ICommand)GetValue(NextCommandProperty); }
			set { SetValue(NextCommandProperty, value); }
		}
	}
}
