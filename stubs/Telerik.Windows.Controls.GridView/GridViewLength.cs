// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): the width of a grid
// column, a number of pixels, a share of the rest (star) or Auto, written as "Auto", "120", "2*".
using System;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridViewLength
    {
        public GridViewLength(double value, GridViewLengthUnitType unitType)
            : this()
        {
            Value = value;
            UnitType = unitType;
        }

        public static GridViewLength Auto
        {
            get { return new GridViewLength(1.0, GridViewLengthUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridViewLengthUnitType UnitType { get; private set; }

        public string ToString(IFormatProvider provider)
        {
            switch (UnitType)
            {
                case GridViewLengthUnitType.Auto:
                    return "Auto";
                case GridViewLengthUnitType.Star:
                    return Value == 1.0 ? "*" : Value.ToString(provider) + "*";
                default:
                    return Value.ToString(provider);
            }
        }

        public override string ToString()
        {
            return ToString(CultureInfo.InvariantCulture);
        }
    }
}
