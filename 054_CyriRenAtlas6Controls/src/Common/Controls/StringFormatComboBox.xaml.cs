/*
 * Wraps a combo box named FormatComboBox whose items are the format choices for a data type.
 * AtlasTargetType (a type given as a string) and TargetType (a Type) both refill the list through
 * StringFormatListConverter.GetFormatTypes, and whichever changed last decides the items.
 * SelectedFormat binds two-way by default, and the style and item template properties are exposed
 * for the XAML to use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    /// <summary>
    ///     Interaction logic for StringFormatComboBox.xaml
    /// </summary>
    public partial class StringFormatComboBox : UserControl
    {
        public StringFormatComboBox()
        {
            // Creates FormatComboBox, which both change callbacks write to.
            InitializeComponent();
        }

        public static readonly DependencyProperty AtlasTargetTypeProperty =
            DependencyProperty.Register("AtlasTargetType", typeof (string), typeof (StringFormatComboBox),
                new PropertyMetadata((sender, e) => ((StringFormatComboBox) sender).OnAtlasTargetTypeChanged(sender, e)));

        public string AtlasTargetType
        {
            get { return (string) GetValue(AtlasTargetTypeProperty); }
            set { SetValue(AtlasTargetTypeProperty, value); }
        }

        private void OnAtlasTargetTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The new value is passed on as object, and GetFormatTypes branches on whether it is a
            // string or a Type; a null value gives an empty list.
            FormatComboBox.ItemsSource = StringFormatListConverter.GetFormatTypes(e.NewValue);
        }

        public static readonly DependencyProperty TargetTypeProperty =
            DependencyProperty.Register("TargetType", typeof (Type), typeof (StringFormatComboBox),
                new PropertyMetadata((sender, e) => ((StringFormatComboBox)sender).OnTargetTypeChanged(sender, e)));

        public Type TargetType
        {
            get { return (Type) GetValue(TargetTypeProperty); }
            set { SetValue(TargetTypeProperty, value); }
        }

        private void OnTargetTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shares the list with AtlasTargetType, so setting both leaves the items from the
            // later change; for example, setting AtlasTargetType and then TargetType to
            // typeof(DateTime) shows the eight date formats.
            FormatComboBox.ItemsSource = StringFormatListConverter.GetFormatTypes(e.NewValue);
        }


        /// <summary>
        /// Two-way by default, so a format picked in the control reaches the bound source without
        /// the binding specifying Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedFormatProperty =
            DependencyProperty.Register("SelectedFormat", typeof (string), typeof (StringFormatComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SelectedFormat
        {
            get { return (string) GetValue(SelectedFormatProperty); }
            set { SetValue(SelectedFormatProperty, value); }
        }

        public static readonly DependencyProperty ComboBoxStyleProperty =
            DependencyProperty.Register("ComboBoxStyle", typeof(Style), typeof(StringFormatComboBox),
                new PropertyMetadata());

        public Style ComboBoxStyle
        {
            get { return (Style)GetValue(ComboBoxStyleProperty); }
            set { SetValue(ComboBoxStyleProperty, value); }
        }

        public static readonly DependencyProperty StringFormatItemTemplateProperty =
            DependencyProperty.Register("StringFormatItemTemplate", typeof(DataTemplate), typeof(StringFormatComboBox),
                new PropertyMetadata());

        public DataTemplate StringFormatItemTemplate
        {
            get { return (DataTemplate)GetValue(StringFormatItemTemplateProperty); }
            set { SetValue(StringFormatItemTemplateProperty, value); }
        }
    }
}
