// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Editors.v12.2): the date editor, a masked
// editor for dates.
namespace Infragistics.Windows.Editors
{
    public class XamDateTimeEditor : XamMaskedEditor
    {
    }
}
