/*
 * Converts a bound value by looking it up in a list of key/value pairs declared in XAML, and
 * converts back by searching the values instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// ContentProperty makes KeyValueItem elements written inside the converter in XAML go into
    /// Items.
    /// </summary>
    [ContentProperty("Items")]
    public class KeyValueDictionary : IValueConverter
    {
        private readonly List<KeyValueItem> _items = new List<KeyValueItem>();

        public List<KeyValueItem> Items { get { return _items; } }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The first item whose Key equals the value wins, so later duplicates are never used,
            // and no match yields null. Key.Equals needs matching types, so a string key "1" does
            // not match the int 1.
            var item = Items.FirstOrDefault(i => i.Key.Equals(value));
            return item == null ? null : item.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = Items.FirstOrDefault(i => i.Value.Equals(value));
            return item == null ? null : item.Key;
        }

        #endregion
    }

    [ContentProperty("Value")]
    public class KeyValueItem
    {
        public object Key { get; set; }
        public object Value { get; set; }
    }
}
