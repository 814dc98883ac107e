namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Tells whether two node values of a DirectedAcyclicGraph are the same.
    /// </summary>
    public delegate bool ComparatorDelegate(object a, object b);
}
