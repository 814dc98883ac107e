namespace CyriRen.Atlas6.Common.PCL
{
    public enum Aggregation
    {
        /// <summary>
        /// None is set to -1, so Average is 0 and each later member is its position minus one; code
        /// that stores or compares numeric values depends on this offset.
        /// </summary>
        None = -1,
        Average,
        Sum,
        Minimum,
        Maximum,
        Count,
        Database,
        MultipleFieldSum,
        // Used by CyriRen.Atlas6.CommonClient (051).
        Values,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        NotApplicable, Total, Unknown,
        // The wizards' aggregation of a field left as it is (DataFieldProperties): no aggregation, as the services read it.
        Custom = None
    }
}
