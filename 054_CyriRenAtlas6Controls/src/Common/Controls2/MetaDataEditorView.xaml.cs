/*
 * Code-behind for a metadata editor user control: the constructor loads its XAML layout, and
 * DescriptionLabel is a string dependency property that callers can set or bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Common.Controls2
{

    public partial class MetaDataEditorView : UserControl
    {
        public static readonly DependencyProperty DescriptionLabelProperty = DependencyProperty.Register("DescriptionLabel", typeof(string), typeof(MetaDataEditorView), new PropertyMetadata());
        public string DescriptionLabel
        {
            get { return (string)GetValue(DescriptionLabelProperty); }
            set { SetValue(DescriptionLabelProperty, value); }
        }

        public MetaDataEditorView()
        {
            InitializeComponent();
        }
    }
}
