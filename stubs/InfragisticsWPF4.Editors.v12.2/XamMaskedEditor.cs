// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Editors.v12.2): an editor whose input
// follows a mask.
using System.Windows;

namespace Infragistics.Windows.Editors
{
    public class XamMaskedEditor : ValueEditor
    {
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(XamMaskedEditor));

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }
    }
}
