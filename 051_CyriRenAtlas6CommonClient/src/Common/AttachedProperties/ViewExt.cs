/*
 * Defines three attached properties that let markup pass extra settings to combo-box-like
 * templates: a DataTemplate for the selected item, arbitrary content for the bottom of the
 * control, and the visibility of the arrow. Each has a static get/set pair, as XAML attached
 * properties require.
 */
using System.Windows;

namespace CyriRen.Atlas6.CommonClient.Common.AttachedProperties
{
    public class ViewExt
    {
        public static readonly DependencyProperty SelectionBoxItemTemplateProperty =
            DependencyProperty.RegisterAttached("SelectionBoxItemTemplate", typeof (DataTemplate), typeof (ViewExt),
                new PropertyMetadata());

        public static DataTemplate GetSelectionBoxItemTemplate(DependencyObject obj)
        {
            return (DataTemplate) obj.GetValue(SelectionBoxItemTemplateProperty);
        }

        public static void SetSelectionBoxItemTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(SelectionBoxItemTemplateProperty, value);
        }

        public static readonly DependencyProperty ComboBoxBottomContentProperty =
            DependencyProperty.RegisterAttached("ComboBoxBottomContent", typeof (object), typeof (ViewExt),
                new PropertyMetadata());

        public static object GetComboBoxBottomContent(DependencyObject obj)
        {
            return obj.GetValue(ComboBoxBottomContentProperty);
        }

        public static void SetComboBoxBottomContent(DependencyObject obj, object value)
        {
            obj.SetValue(ComboBoxBottomContentProperty, value);
        }

        public static readonly DependencyProperty ComboBoxArrowVisibilityProperty =
            DependencyProperty.RegisterAttached("ComboBoxArrowVisibility", typeof (Visibility), typeof (ViewExt),
                new PropertyMetadata(Visibility.Visible));

        public static Visibility GetComboBoxArrowVisibility(DependencyObject obj)
        {
            return (Visibility) obj.GetValue(ComboBoxArrowVisibilityProperty);
        }

        public static void SetComboBoxArrowVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(ComboBoxArrowVisibilityProperty, value);
        }
    }
}
