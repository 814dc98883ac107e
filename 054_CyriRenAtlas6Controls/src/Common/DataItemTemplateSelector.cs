/*
 * Chooses a DataTemplate for an item by its runtime type, from DataTypeTemplate entries written as
 * XAML content. DefaultStyle and then the base selector are the fallbacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Common
{
    [ContentProperty("Templates")]
    public class DataItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Holds a DataTemplate despite its name; it is used when no entry matches.
        /// </summary>
        public DataTemplate DefaultStyle { get; set; }
        private List<DataTypeTemplate> _templates = new List<DataTypeTemplate>();

        public List<DataTypeTemplate> Templates
        {
            get { return _templates; }
            set { _templates = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A matching entry whose DataTemplate is null yields null here, so the fallback chain
            // still runs.
            return Templates.Where(style => style.Type.IsInstanceOfType(item)).Select(entry => entry.DataTemplate).FirstOrDefault()
                ?? DefaultStyle
                ?? base.SelectTemplate(item, container);
        }
    }

    [ContentProperty("DataTemplate")]
    public class DataTypeTemplate
    {
        public System.Type Type { get; set; }

        public DataTemplate DataTemplate { get; set; }
    }
}
