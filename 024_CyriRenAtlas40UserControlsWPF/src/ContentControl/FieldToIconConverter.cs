/*
 * Turns a bound field into an icon image: IconType chooses whether the image key comes from the
 * field's type or its aggregation, and the key is loaded through ClientUtility.ImageGet.
 * Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class FieldToIconConverter : IValueConverter
    {
        public enum IconTypeEnum
        {
            FieldType,
            FieldAggregation
        }

        public IconTypeEnum IconType { get; set; } 

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must implement IField, because any other type makes this cast throw.
            IField _f = (IField)value;

            string _fieldImageKey;

            // FieldOutputField carries its type as a property, while other fields keep it in the
            // Attributes entry named Type.
            if (_f is FieldOutputField)
                _fieldImageKey = GetImage_FieldOutputField(_f);
            else
                _fieldImageKey = GetImage_IField(_f);

            // A null or empty key from either helper becomes blank, so ImageGet always receives a
            // key.
            _fieldImageKey = String.IsNullOrEmpty(_fieldImageKey) ? "blank" : _fieldImageKey;

            return AtlasCommonClient.ClientUtility.ImageGet(_fieldImageKey);
        }

        private string GetImage_IField(IField field)
        {
            string _fieldImageKey = String.Empty;
            if (IconType == IconTypeEnum.FieldType)
            {
                field.Attributes.TryGetValue("Type", out _fieldImageKey);
            }
            else if (IconType == IconTypeEnum.FieldAggregation)
            {
                // For either kind of field, the aggregation's ToString text serves as the image
                // key.
                _fieldImageKey = field.Aggregation.ToString();
            }
            return _fieldImageKey;
        }

        private string GetImage_FieldOutputField(IField field)
        {
            string _fieldImageKey = String.Empty;
            if (IconType == IconTypeEnum.FieldType)
            {
                _fieldImageKey = ((FieldOutputField)field).Type; 
            }
            else if (IconType == IconTypeEnum.FieldAggregation)
            {
                _fieldImageKey = field.Aggregation.ToString();
            }
            return _fieldImageKey;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
