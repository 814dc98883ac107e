/*
 * Marks a view class with the view model types it displays; several attributes may share one
 * class.
 */
using System;

namespace CyriRen.Atlas6.Controls {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ViewModelDataTypeAttribute : Attribute {
        public ViewModelDataTypeAttribute(Type viewModelType) {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; set; }
    }
}
