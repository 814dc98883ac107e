using System;

namespace CyriRen.Atlas6.Common.Attributes
{
    /// <summary>
    /// A display label for an enum member (read by reflection, e.g. for LicenseCapabilities).
    /// Kept beside the enums so their members can carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumLabelAttribute : Attribute
    {
        public EnumLabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    /// <summary>
    /// The label a licence capability shows; it is read before EnumLabelAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LicenseLabelAttribute : Attribute
    {
        public LicenseLabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }
}
