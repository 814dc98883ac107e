/*
 * Turns a ResourceDictionary into a list of (name, brush) pairs sorted by name, one pair per Color
 * resource, so a sample view can show a palette as swatches. Entries whose value is not a Color
 * are skipped, and an input that is not a dictionary gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace CyriRen.Atlas6.CommonClient.Common.Sample
{
    public class ResourceDictionaryToListConverter : MarkupExtension, IValueConverter
    {
        private static ResourceDictionaryToListConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ResourceDictionaryToListConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var resourceDictionary = value as ResourceDictionary;
            if (resourceDictionary != null)
            {
                var colors = new List<Tuple<string, Brush>>();
                foreach (var resource in resourceDictionary.OfType<System.Collections.DictionaryEntry>())
                {
                    if (resource.Value is Color)
                    {
                        // Every "Color" in the key text is removed and the colour is wrapped in a
                        // new SolidColorBrush, so key "AccentColor" holding #FF0000 becomes
                        // ("Accent", a red brush).
                        var colorName = Tuple.Create(resource.Key.ToString().Replace("Color", ""), (Brush)new SolidColorBrush((Color)resource.Value));
                        colors.Add(colorName);
                    }
                }
                // Sorting on the stripped name puts the swatches in alphabetical order, and ToList
                // hands the binding one concrete list.
                return colors.OrderBy(t => t.Item1).ToList();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
