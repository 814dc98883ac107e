/*
 * Subclasses XamDataGrid so that every XamDateTimeEditor inside the grid shows dates in the
 * current culture's short date pattern and uses the masked editor's date mask.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace CyriRen.Atlas40.AtlasCommonClient.WPF
{
    public class XamDataGridEx : XamDataGrid
    {
        public XamDataGridEx()
        {
            Style editorStyle = new Style(typeof(XamDateTimeEditor));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProperty,
                                           System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProviderProperty,
                                           System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat));
            editorStyle.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, "{date}"));

            // Keyed by type, so the style applies implicitly to date editors within the grid's
            // resources. The culture is read once at construction, so a later culture change does
            // not affect an existing grid.
            this.Resources.Add(typeof(XamDateTimeEditor), editorStyle);
        }
            
    }
}
