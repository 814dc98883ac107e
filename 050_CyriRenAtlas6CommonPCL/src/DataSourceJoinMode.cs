namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceJoinMode
    {
        /// <summary>
        /// Outer joins keep parent rows that have no match.
        /// </summary>
        InnerJoin, OuterJoin,
        // Used by CyriRen.Atlas6.CommonClient (051): join on the relation ("=") or on named fields ("~").
        Relation, Field, EqualTo = Relation, Like = Field,
        // Used by CyriRen.Atlas6.ClientServiceLibrary (048) and Controls.MVM (055): the same joins under short names.
        Inner = InnerJoin, Outer = OuterJoin, Left = OuterJoin
    }
}
