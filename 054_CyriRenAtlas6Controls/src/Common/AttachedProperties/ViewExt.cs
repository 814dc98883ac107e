/*
 * Attached properties that drive a smoke screen overlay on an element from a CommonViewState. When
 * ViewState changes, a SmokeScreenControl is created for the element if none exists yet and cached
 * in the SmokeScreen property. The current SmokeScreenBrush is then copied onto it. A move into
 * Editing gives the element keyboard focus and removes the overlay; a move into Validating shows
 * it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CyriRen.Atlas6.CommonClient.Common.Controls;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.Common.AttachedProperties
{
    public static class ViewExt
    {
        #region SmokeScreenBrushProperty
        /// <summary>
        /// Read only when ViewState changes, so a brush set later reaches the overlay at the next
        /// state change.
        /// </summary>
        public static readonly DependencyProperty SmokeScreenBrushProperty = DependencyProperty.RegisterAttached("SmokeScreenBrush", typeof(Brush), typeof(ViewExt), new PropertyMetadata());

        public static Brush GetSmokeScreenBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(SmokeScreenBrushProperty);
        }

        public static void SetSmokeScreenBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(SmokeScreenBrushProperty, value);
        }
        #endregion

        #region SmokeScreenProperty
        public static readonly DependencyProperty SmokeScreenProperty = DependencyProperty.RegisterAttached("SmokeScreen", typeof(SmokeScreenControl), typeof(ViewExt), new PropertyMetadata());

        public static SmokeScreenControl GetSmokeScreen(DependencyObject obj)
        {
            return (SmokeScreenControl)obj.GetValue(SmokeScreenProperty);
        }

        public static void SetSmokeScreen(DependencyObject obj, SmokeScreenControl value)
        {
            obj.SetValue(SmokeScreenProperty, value);
        }
        #endregion

        public static readonly DependencyProperty ViewStateProperty = DependencyProperty.RegisterAttached("ViewState", typeof(CommonViewState), typeof(ViewExt), new PropertyMetadata(OnViewStateChanged));

        public static CommonViewState GetViewState(DependencyObject obj)
        {
            return (CommonViewState)obj.GetValue(ViewStateProperty);
        }

        public static void SetViewState(DependencyObject obj, CommonViewState value)
        {
            obj.SetValue(ViewStateProperty, value);
        }

        private static void OnViewStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            var smoke = GetSmokeScreen(d);
            // The overlay is created once and stored on the element, so later state changes reuse
            // the same control.
            if (smoke == DependencyProperty.UnsetValue || smoke == null)
            {
                smoke = new SmokeScreenControl(element);
                SetSmokeScreen(element, smoke);
            }
            var brush = GetSmokeScreenBrush(d);
            smoke.ScreenBrush = brush;
            // The switch runs only when both values are CommonViewState and they differ; otherwise
            // the change only sets up the overlay and its brush.
            if (e.OldValue is CommonViewState && e.NewValue is CommonViewState)
            {
                var oldVal = (CommonViewState)e.OldValue;
                var newVal = (CommonViewState)e.NewValue;
                if (oldVal != newVal)
                {
                    switch (newVal)
                    {
                        case CommonViewState.Editing:
                            if (element != null)
                            {
                                // Focusable is forced on so that Keyboard.Focus can take effect
                                // even on an element that is not focusable by default.
                                element.Focusable = true;
                                Keyboard.Focus(element);
                            }
                            smoke.RemoveSmokeScreen();
                            break;
                        case CommonViewState.Validating:
                            smoke.ShowSmokeScreen();
                            break;
                        // Any new state other than Editing or Validating throws
                        // ArgumentOutOfRangeException from inside the property change.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
