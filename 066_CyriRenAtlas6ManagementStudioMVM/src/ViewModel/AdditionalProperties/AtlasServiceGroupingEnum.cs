namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    /// <summary>
    /// Predefined grouping schemes for service IP dictionary
    /// </summary>
    public enum AtlasServiceGroupingEnum
    {
        /// <summary>
        /// None leaves the service list ungrouped.
        /// </summary>
        None,
        ByService,
        ByServer,
        ByUserGroup
    }
}
