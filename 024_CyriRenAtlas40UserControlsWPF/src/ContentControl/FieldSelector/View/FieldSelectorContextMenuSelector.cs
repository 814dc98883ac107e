using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View
{
    /// <summary>
    /// This little valueconverter converts a view model object into a context menu - since we're
    /// choosing at the root level it becomes slightly more difficult than usual
    /// </summary>
    public class FieldSelectorContextMenuSelector : IValueConverter
    {
        /// <summary>
        /// Both menus are assigned where the converter is declared. Whichever one is left unset
        /// comes back as null.
        /// </summary>
        public ContextMenu DataSourceContextMenu { get; set; }
        public ContextMenu FieldContextMenu { get; set; }

        /// <summary>
        /// Only child data sources get the data source menu. A root data source falls through to
        /// null and so gets no context menu, and fields always get the field menu.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DataSourceViewModel && ((DataSourceViewModel)value).IsChildDataSource)
            {
                return DataSourceContextMenu;
            }

            if (value is FieldViewModel)
            {
                return FieldContextMenu;
            }
                                    
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
