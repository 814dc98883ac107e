namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceType
    {
        /// <summary>
        /// The kind of a data source; the type becomes part of the key built by
        /// Constants.CreateDataSourceKey.
        /// </summary>
        Table, View, Query, Cache, Temporary, BufferedTemporary,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.AX (071).
        Left, Map,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.OLAP (079).
        CompositeDataSource,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.DB (074).
        DbSource,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.OData (078).
        PrimaryTable,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.CRM (072).
        CRM,
        // Used by CyriRen.Atlas6.CommonClient (051).
        TableValuedFunction, QueryResult, Entity, Local,
        CalloffSecondary,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        Relation
    }

}
