namespace CyriRen.Atlas6.Controls.MVM.LinkVisualisation
{
    /// <summary>
    /// Query Node Callback interface.
    /// Provides access to Callback Events from Query Node
    /// </summary>
    public interface IQueryNodeCallback
    {
        /// <summary>
        /// On Edit NodeProperty
        /// - Edit the properties of the Query 
        /// </summary>
        void OnEdit(QueryNode node);
    }
}
