/*
 * Code-behind for a user control that shows Text with an icon from IconTemplate and hosts
 * arbitrary PopupContent. It only declares these as bindable dependency properties and loads its
 * markup, leaving layout and popup behavior to the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Scheduler.Controls
{
    /// <summary>
    /// Interaction logic for CustomComboBox.xaml
    /// </summary>
    public partial class CustomComboBox : UserControl
    {
        /// <summary>
        /// Text starts as the placeholder "Text here" until set, while PopupContent and
        /// IconTemplate start as null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(CustomComboBox), new PropertyMetadata("Text here"));
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(CustomComboBox), new PropertyMetadata());
        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register(nameof(IconTemplate), typeof(ControlTemplate), typeof(CustomComboBox), new PropertyMetadata());

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public ControlTemplate IconTemplate
        {
            get { return (ControlTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }

        public CustomComboBox()
        {
            InitializeComponent();
        }
    }
}
