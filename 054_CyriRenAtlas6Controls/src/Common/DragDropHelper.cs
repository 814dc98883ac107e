namespace CyriRen.Atlas6.Controls.Common {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Telerik.Windows.Controls;
	using Telerik.Windows.DragDrop;

	/// <summary>
	/// Provides support for disabling captured dragging. Telerik stopped by implementing captured dragging, see
	/// http://www.telerik.com/support/kb/wpf/drag-and-drop/details/disable-execution-of-captured-drag-sequences.
	/// We overrruled their decision in that several of our controls (the slot list, the column list) depend
	/// heavily on editing controls that would otherwise disappear without warning upon dragging.
	/// </summary>
	public static class DragDropHelper {
		/// <summary>
		/// Defines the attached property for allowing captured dragging.
		/// </summary>
		public static readonly DependencyProperty DisableDragCaptureProperty =
			DependencyProperty.RegisterAttached(
				"DisableDragCapture", typeof(bool), typeof(DragDropHelper), new PropertyMetadata(OnAllowDragCaptureChanged));

		/// <summary>
		/// Reads attached property DisableDragCaptureProperty for the specified dependency object.
		/// </summary>
		/// <param name="obj">Source dependency object.</param>
		/// <returns>Value of property.</returns>
		public static bool GetDisableDragCapture(DependencyObject obj) {
			return (bool)obj.GetValue(DisableDragCaptureProperty);
		}

		/// <summary>
		/// Sets value of attached property DisableDragCaptureProperty for the specified dependency object.
		/// </summary>
		/// <param name="obj">Target dependency object.</param>
		/// <param name="value">Value to set.</param>
		public static void SetDisableDragCapture(DependencyObject obj, bool value) {
			obj.SetValue(DisableDragCaptureProperty, value);
		}

		/// <summary>
		/// The new value is not inspected: any change of the attached property re-hooks the mouse
		/// handlers.
		/// </summary>
		private static void OnAllowDragCaptureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var element = d as FrameworkElement;
			if (null != element) {
				// Removing first keeps repeated changes from attaching the handlers twice.
				// Removing a handler that was never added does nothing.
				UnregisterDragCaptureEvents(element);
				RegisterDragCaptureEvents(element);
			}
		}

		private static void RegisterDragCaptureEvents(FrameworkElement item) {
			// The tunnelling preview event reaches this element before the bubbling
			// MouseLeftButtonDown handlers.
			item.PreviewMouseLeftButtonDown += OnPreviewMouseDown;
			item.MouseLeave += OnMouseLeave;
		}

		private static void UnregisterDragCaptureEvents(FrameworkElement item) {
			item.PreviewMouseLeftButtonDown -= OnPreviewMouseDown;
			item.MouseLeave -= OnMouseLeave;
		}

		private static void OnMouseLeave(object sender, MouseEventArgs e) {
			// Null when the element is not inside a ListBoxItem; nothing changes then.
			var listBoxItem = ((FrameworkElement)sender).ParentOfType<ListBoxItem>();
			if (null != listBoxItem) {
				// Leaving the element turns captured dragging on again for the item, so drags
				// begun elsewhere on it behave normally.
				DragDropManager.SetAllowCapturedDrag(listBoxItem, true);
			}
		}

		private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
			var listBoxItem = ((FrameworkElement)sender).ParentOfType<ListBoxItem>();
			if (null != listBoxItem) {
				// A press inside the element turns off captured dragging on the enclosing item, so
				// its editing control stays alive when a drag starts.
				DragDropManager.SetAllowCapturedDrag(listBoxItem, false);
			}
		}
	}
}
