using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.Common
{
    /// <summary>
    /// Converter to generate dummy <see cref="WizardItem"/> for the placeholders
    /// </summary>
    public class WizardItemPlaceholderConverter : MarkupExtension, IMultiValueConverter
    { 
        /// <inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each use in markup gets a new converter.
            return new WizardItemPlaceholderConverter();
        }

        /// <summary>
        /// Copies the list and pads it with placeholder items up to the given number of pages.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="numPages"></param>
        /// <returns></returns>
        static object Concat(IList<WizardItem> list, int numPages)
        {
            // Always returns a new list, so the bound source list is never modified.
            List<WizardItem> l = new List<WizardItem>(list);
            if (list != null)
            {
                // This is zero or negative when numPages is not above the item count, and then
                // nothing is added. For example, 3 items with numPages 5 adds 2 NullWizardItem
                // entries.
                int placholders = numPages - list.Count;
                for (int i = 0; i < placholders; i++)
                {
                    l.Add(new NullWizardItem());
                }
            }
            return l;
        }

        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the item list first and the page count second. Any other input yields null.
            if (values.Length == 2 && values[0] is IList<WizardItem> && values[1] is int)
            {
                return Concat((IList<WizardItem>)values[0], (int)values[1]);
            }
            return null;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
