namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// A data source was ticked (selection true) or unticked in the data source search selector.
    /// </summary>
    public delegate void DataSourceSelectionChangedDelegate(TableSearchResults item, bool selection);
}
