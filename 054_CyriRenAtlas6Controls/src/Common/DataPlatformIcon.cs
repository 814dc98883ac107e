namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;

	using CyriRen.Atlas6.Common.PCL;

	/// <summary>
	/// Simple icon template for a data platform.
	/// </summary>
	public class DataPlatformIcon : System.Windows.Controls.Control {
		/// <summary>
		/// Current data platform of the icon.
		/// </summary>
		public static readonly DependencyProperty DataPlatformProperty = DependencyProperty.Register("DataPlatform",
			typeof(DataPlatform), typeof(DataPlatformIcon),
			new FrameworkPropertyMetadata(DataPlatform.Atlas, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Without this override the control would not pick up a theme style keyed on
		/// DataPlatformIcon.
		/// </summary>
		static DataPlatformIcon() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DataPlatformIcon),
				new FrameworkPropertyMetadata(typeof(DataPlatformIcon)));
		}

		/// <summary>
		/// Gets or sets data platform of the icon.
		/// </summary>
		public DataPlatform DataPlatform {
			// Returns DataPlatform.Atlas until set. A change triggers a re-render because of
			// AffectsRender.
			get {
				return (DataPlatform)this.GetValue(DataPlatformProperty);
			}

			set {
				this.SetValue(DataPlatformProperty, value);
			}
		}
	}
}
