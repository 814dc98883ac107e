// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): reads a value of a
// chart point from its data item, here a named property.
using System.ComponentModel;

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class DataPointBinding
    {
        public abstract object GetValue(object instance);
    }

    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public PropertyNameDataPointBinding(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        public override object GetValue(object instance)
        {
            var property = instance == null ? null : TypeDescriptor.GetProperties(instance).Find(PropertyName, false);
            return property == null ? null : property.GetValue(instance);
        }
    }
}
