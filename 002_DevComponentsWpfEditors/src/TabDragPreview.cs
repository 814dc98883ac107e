using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace DevComponents.WpfEditors
{
	/// <summary>
	/// Represents SuperTabItem drag preview displayed as Adorned control when user is dragging SuperTabItem to new location.
	/// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class TabDragPreview : System.Windows.Controls.Control
	{
		public static readonly DependencyProperty DragTabProperty;

		/// <summary>
		/// Gets or sets SuperTabItem that is used as source for displaying TabDragPreview control.
		/// </summary>
		public SuperTabItem DragTab
		{
			get { return (SuperTabItem)GetValue(DragTabProperty); }
			set { SetValue(DragTabProperty, value); }
		}
		/// <summary>
		/// DragTab is null until set and has no change callback. Overriding the default style key
		/// makes the theme style keyed by this type supply the look.
		/// </summary>
		static TabDragPreview()
		{
			DragTabProperty = DependencyProperty.Register("DragTab", typeof(SuperTabItem), typeof(TabDragPreview),
				new UIPropertyMetadata(null));

			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TabDragPreview), new FrameworkPropertyMetadata(typeof(TabDragPreview)));
		}
	}
}
