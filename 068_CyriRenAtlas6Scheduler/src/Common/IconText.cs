/*
 * Defines a control with no logic of its own that exposes a string and a ControlTemplate as
 * bindable dependency properties, so a style or template can draw an icon beside text.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Scheduler.Common
{
    public class IconText : Control
    {
        /// <summary>
        /// Both properties start as null because their metadata gives no default value.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(IconText), new PropertyMetadata());
        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register(nameof(IconTemplate), typeof(ControlTemplate), typeof(IconText), new PropertyMetadata());

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ControlTemplate IconTemplate
        {
            get { return (ControlTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }
    }
}
