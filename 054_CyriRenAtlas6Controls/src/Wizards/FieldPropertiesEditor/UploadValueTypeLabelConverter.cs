/*
 * Value converter, used as a XAML markup extension, that turns an UploadValueType into its display
 * label from AtlasLabel.Instance. ProvideValue hands out one shared instance created on first use.
 * Conversion works in one direction only.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor
{
    [ValueConversion(typeof(UploadValueType), typeof(string))]
    public class UploadValueTypeLabelConverter: MarkupExtension,IValueConverter
    {
        private static UploadValueTypeLabelConverter _instance;

        public UploadValueTypeLabelConverter()
        {
            DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Because the instance is stored in a static field, every markup use after the first
            // gets the same converter object.
            return _instance ?? (_instance = new UploadValueTypeLabelConverter());
        }

        /// <summary>
        /// Labels are read from AtlasLabel.Instance on each call rather than cached.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not an UploadValueType, including null, pass through unchanged.
            if (value is UploadValueType)
            {
                switch ((UploadValueType)value)
                {
                    case UploadValueType.Value:
                        return AtlasLabel.Instance.Value;
                    case UploadValueType.Incremental:
                        return AtlasLabel.Instance.Incremental;
                    case UploadValueType.MultiColumns:
                        return AtlasLabel.Instance.MultiColumn;
                    case UploadValueType.ParentField:
                        return AtlasLabel.Instance.ParentFieldList;
                    case UploadValueType.ChildField:
                        return AtlasLabel.Instance.ChildFieldList;
                    case UploadValueType.ReferenceField:
                        return AtlasLabel.Instance.ReferenceField;
                    default:
                        // An enum value outside the six listed members throws instead of returning
                        // a label.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
