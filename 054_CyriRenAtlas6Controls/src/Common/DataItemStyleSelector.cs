/*
 * Picks a WPF Style for a data item by its runtime type, from DataTypeStyle entries written
 * straight inside the selector in XAML. When no entry fits, DefaultStyle is used, and then the
 * base selector.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Common
{
    [ContentProperty("Styles")]
    public class DataItemStyleSelector : StyleSelector
    {

        private List<DataTypeStyle> _styles = new List<DataTypeStyle>();

        public List<DataTypeStyle> Styles
        {
            get { return _styles; }
            set { _styles = value; }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The first entry in list order whose Type accepts the item wins, subclasses included,
            // so derived types must be listed before base types; a null item matches no entry.
            return Styles.Where(style => style.Type.IsInstanceOfType(item)).Select(entry => entry.Style).FirstOrDefault()
                ?? DefaultStyle
                ?? base.SelectStyle(item, container);
        }

        public Style DefaultStyle { get; set; }
    }

    [ContentProperty("Style")]
    public class DataTypeStyle
    {
        public System.Type Type { get; set; }

        public Style Style { get; set; }
    }
}
