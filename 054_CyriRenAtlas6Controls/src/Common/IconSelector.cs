/*
 * One-way value converter that turns a bound key into display content. Each IconEntry pairs a key
 * with a UIElement, entries are added as XAML content, and the first entry whose Key equals the
 * value supplies the result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Common
{
    [ContentProperty("Icons")]
    public class IconSelector : IValueConverter
    {
        private List<IconEntry> _icons = new List<IconEntry>();
        public List<IconEntry> Icons
        {
            get { return _icons; }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison is Key.Equals(value), so a boxed number or enum must match the key's
            // type as well as its value. An unmatched value gets a new TextBlock placeholder.
            IconEntry matchingEntry = Icons.FirstOrDefault(entry => entry.Key.Equals(value));
            if (matchingEntry == null)
                return new TextBlock { Text = "..." };
            else
                return matchingEntry.Content;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ContentProperty("Content")]
    public class IconEntry
    {
        public object Key { get; set; }
        public UIElement Content { get; set; }
    }
}
