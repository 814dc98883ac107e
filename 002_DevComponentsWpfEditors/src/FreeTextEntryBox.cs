/*
 * Extends TextBox with a self-managed watermark and two plain events. ApplyValue fires on Enter,
 * on each text change made while the box has focus, and on losing focus. RevertValue fires on
 * Escape. The read-only WatermarkVisibility is recomputed by UpdateWatermarkVisibility when
 * WatermarkEnabled or WatermarkBehavior changes, when keyboard focus moves in or out, and on each
 * text change. FreeTextEntryConversionEventArgs carries a typed-in string to routed-event
 * handlers, which can report a converted value back.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Security.Permissions;

namespace DevComponents.WpfEditors
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class FreeTextEntryBox : System.Windows.Controls.TextBox
	{
        /// <summary>
        /// Raised with the key event args when Escape is pressed; listeners decide what reverting
        /// means.
        /// </summary>
        public event EventHandler RevertValue;
        public event EventHandler ApplyValue;

		#region Watermark Properties
        /// <summary>
        /// Registered read-only, so outside code can read WatermarkVisibility but not set it. It
        /// starts Collapsed and stays so until something calls UpdateWatermarkVisibility.
        /// </summary>
        private static readonly DependencyPropertyKey WatermarkVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("WatermarkVisibility", typeof(Visibility), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(Visibility.Collapsed));
		
		/// <summary>
		/// Identifies the WatermarkVisibility property
		/// </summary>
        public static readonly DependencyProperty WatermarkVisibilityProperty = WatermarkVisibilityPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the WatermarkVisibility property. This dependency property 
		/// indicates whether watermark should be displayed.
        /// </summary>
		public Visibility WatermarkVisibility
		{
			get { return (Visibility)GetValue(WatermarkVisibilityProperty); }
            internal set { SetValue(WatermarkVisibilityPropertyKey, value); }
		}

		/// <summary>
		/// Identifies WatermarkText property
		/// </summary>
		public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(FreeTextEntryBox),
			new UIPropertyMetadata(""));

		/// <summary>
		/// Gets the WatermarkText property. This dependency property 
		/// indicates the text that is used as watermark.
		/// </summary>
		public string WatermarkText
		{
			get { return (string)GetValue(WatermarkTextProperty); }
			set { SetValue(WatermarkTextProperty, value); }
		}
		
		/// <summary>
		/// Identifies the WatermarkAlignment property.
		/// </summary>
        public static readonly DependencyProperty WatermarkAlignmentProperty = DependencyProperty.Register("WatermarkAlignment", typeof(HorizontalAlignment), typeof(FreeTextEntryBox), 
            new UIPropertyMetadata(HorizontalAlignment.Left));
		/// <summary>
		/// Gets or sets the Watermark text alignment.
		/// </summary>
        [DefaultValue(HorizontalAlignment.Left), Description("Indicates watermark text alignment."), Category("Watermark")]
		public HorizontalAlignment WatermarkAlignment
		{
			get { return (HorizontalAlignment)GetValue(WatermarkAlignmentProperty); }
			set { SetValue(WatermarkAlignmentProperty, value); }
		}
		
		/// <summary>
		/// Identifies WatermarkBrush dependency property.
		/// </summary>
		public static readonly DependencyProperty WatermarkBrushProperty = DependencyProperty.Register("WatermarkBrush", typeof(System.Windows.Media.Brush), typeof(FreeTextEntryBox),
			new UIPropertyMetadata(System.Windows.Media.Brushes.DarkGray));

		/// <summary>
		/// Gets or sets the Watermark brush.
		/// </summary>
		[Category("Watermark"), Browsable(true), Description("Indicates watermark text brush.")]
		public System.Windows.Media.Brush WatermarkBrush
		{
			get { return (System.Windows.Media.Brush)GetValue(WatermarkBrushProperty); }
			set { SetValue(WatermarkBrushProperty, value); }
		}
        /// <summary>
        /// Identifies the WatermarkBehavior dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkBehaviorProperty =
            DependencyProperty.Register("WatermarkBehavior", typeof(eWatermarkBehavior),
                                        typeof(FreeTextEntryBox),
                                        new UIPropertyMetadata(eWatermarkBehavior.HideOnFocus,
                                                               OnWatermarkBehaviorChanged));

        /// <summary>
        /// Gets or sets the behavior for displaying the Watermark text.
        /// </summary>
        [Description("Indicates watermark hiding behaviour."), Category("Watermark")]
        public eWatermarkBehavior WatermarkBehavior
        {
            get { return (eWatermarkBehavior)GetValue(WatermarkBehaviorProperty); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }

        private static void OnWatermarkBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FreeTextEntryBox editor = o as FreeTextEntryBox;
            if (editor != null)
                editor.OnWatermarkBehaviorChanged((eWatermarkBehavior)e.OldValue, (eWatermarkBehavior)e.NewValue);
        }
        /// <summary>
        /// Switching behavior re-evaluates the watermark immediately instead of waiting for the
        /// next focus or text change.
        /// </summary>
        protected virtual void OnWatermarkBehaviorChanged(eWatermarkBehavior oldValue, eWatermarkBehavior newValue)
        {
            UpdateWatermarkVisibility();
        }

        /// <summary>
        /// The result starts as Collapsed, so a disabled watermark, or any behavior value other
        /// than the two tested here, hides it. HideNonEmpty shows it only while Text is null or
        /// empty, whatever the focus. HideOnFocus shows it only while the box lacks focus, even if
        /// it holds text. Example: HideOnFocus with Text "abc" and no focus gives Visible.
        /// </summary>
        private void UpdateWatermarkVisibility()
        {
            Visibility newVisibiliy = Visibility.Collapsed;
            if (WatermarkEnabled)
            {
                if (WatermarkBehavior == eWatermarkBehavior.HideNonEmpty && string.IsNullOrEmpty(this.Text))
                    newVisibiliy = Visibility.Visible;
                else if (WatermarkBehavior == eWatermarkBehavior.HideOnFocus && !this.IsFocused)
                    newVisibiliy = Visibility.Visible;
            }
            this.WatermarkVisibility = newVisibiliy;
        }

        /// <summary>
        /// Recomputes before the base handler runs. The computation tests IsFocused rather than
        /// whether keyboard focus is within the element.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
            base.OnIsKeyboardFocusWithinChanged(e);
        }

		#region Watermark Settings

		/// <summary>
		/// Identifies the WatermarkEnabled dependecy property.
		/// </summary>
        public static readonly DependencyProperty WatermarkEnabledProperty = DependencyProperty.Register("WatermarkEnabled", typeof(bool), typeof(FreeTextEntryBox),
			new UIPropertyMetadata(true, OnWatermarkEnabledChanged));
		
		private static void OnWatermarkEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
            FreeTextEntryBox editor = o as FreeTextEntryBox;
            if (editor != null)
                editor.OnWatermarkEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
		}

        protected virtual void OnWatermarkEnabledChanged(bool oldValue, bool newValue)
		{
            UpdateWatermarkVisibility();
		}

		/// <summary>
		/// Gets or sets whether watermark text should be displayed or not.
		/// </summary>
		public bool WatermarkEnabled
		{
            get
            {
                return (bool)GetValue(WatermarkEnabledProperty);
            }
            set
            {
                SetValue(WatermarkEnabledProperty, value);
            }
		}
		#endregion

		#endregion

		#region Static Constructor
        /// <summary>
        /// Sets the default style key to this type, so the theme's FreeTextEntryBox style is used
        /// instead of the plain TextBox style.
        /// </summary>
        static FreeTextEntryBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FreeTextEntryBox), new FrameworkPropertyMetadata(typeof(FreeTextEntryBox)));
        }
		#endregion

        #region Event Handling

        /// <summary>
        /// The event is raised only if at least one handler is attached. The args passed through
        /// may be key args, routed args or EventArgs.Empty, depending on the caller.
        /// </summary>
        private void OnApplyValue(EventArgs e)
        {
            if (ApplyValue != null)
                ApplyValue(this, e);
        }

        private void OnRevertValue(EventArgs e)
        {
            if (RevertValue != null)
                RevertValue(this, e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Return and Escape are reported to listeners and then still handed to the base
            // TextBox; this override does not set Handled.
            if (e.Key == Key.Return)
            {
                this.OnApplyValue(e);
            }
            else if (e.Key == Key.Escape)
            {
                this.OnRevertValue(e);
            }
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Only edits made while focused raise ApplyValue, so setting Text from code while the
            // box is unfocused does not echo back to listeners. The watermark is updated in either
            // case.
            if (this.IsFocused)
                this.OnApplyValue(EventArgs.Empty);
            this.UpdateWatermarkVisibility();
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Raised on every loss of focus, so text that was typed and then left behind is
            // applied even without pressing Enter.
            this.OnApplyValue(e);
            base.OnLostFocus(e);
        }
        #endregion
    }

    /// <summary>
    /// Carries the raw string the user typed. A handler that converts it stores the result in
    /// ControlValue and sets IsValueConverted to signal that no other action is needed.
    /// </summary>
    public class FreeTextEntryConversionEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Contains entered value.
        /// </summary>
        public readonly string ValueEntered;
        /// <summary>
        /// Specifies user entry conversion result.
        /// </summary>
        public object ControlValue;
        /// <summary>
        /// Indicates whether user entry conversion was taken care of and does not require any
        /// other action.
        /// </summary>
        public bool IsValueConverted;

        /// <summary>
        /// ValueEntered is readonly and set only in the constructors, so handlers can replace
        /// ControlValue but not the entered text.
        /// </summary>
        public FreeTextEntryConversionEventArgs(RoutedEvent routedEvent, string valueEntered)
            : base(routedEvent)
        {
            this.ValueEntered = valueEntered;
        }

        /// <summary>
        /// Same as the first overload, but also passes the event source through to RoutedEventArgs.
        /// </summary>
        public FreeTextEntryConversionEventArgs(RoutedEvent routedEvent, object source, string valueEntered)
            : base(routedEvent, source)
        {
            this.ValueEntered = valueEntered;
        }
    }
}
