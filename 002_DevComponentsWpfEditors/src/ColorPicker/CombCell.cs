/*
 * Shows one color as a selectable cell. The Color dependency property defaults to Black, and its
 * change callback keeps the control's Background in step with it. The static constructor registers
 * that property and sets the default style key to this type, so the theme's CombCell style is
 * applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Markup;
using System.Security.Permissions;

namespace DevComponents.WpfEditors.ColorPicker
{
    /// <summary>
    /// Displays the control for selecting colors from the list.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class CombCell : SelectableControl
    {
        #region Private Variables
        public static readonly DependencyProperty ColorProperty;
        #endregion

        #region Static Constructor
        static CombCell()
        {
            Type ownerType = typeof(CombCell);
            // WPF calls OnColorChanged only when the value actually changes. A cell still holding
            // the default Black therefore keeps whatever Background its style gives it until Color
            // is first set to another color.
            ColorProperty = DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), ownerType,
                new UIPropertyMetadata(System.Windows.Media.Colors.Black, new PropertyChangedCallback(OnColorChanged)));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CombCell), new FrameworkPropertyMetadata(typeof(CombCell)));
		}

		private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CombCell colorCell = o as CombCell;
			if (colorCell != null)
				colorCell.OnColorChanged((System.Windows.Media.Color)e.OldValue, (System.Windows.Media.Color)e.NewValue);
		}

		protected virtual void OnColorChanged(System.Windows.Media.Color oldValue, System.Windows.Media.Color newValue)
		{
			// Each change creates a new brush rather than modifying the previous one, so a brush
			// shared with other elements is never altered here.
			Background = new System.Windows.Media.SolidColorBrush(newValue);
		}
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Color property.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        
        #endregion
    }
}
