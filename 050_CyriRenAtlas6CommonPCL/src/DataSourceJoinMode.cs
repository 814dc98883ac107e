namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceJoinMode
    {
        /// <summary>
        /// Outer joins keep parent rows that have no match.
        /// </summary>
        InnerJoin, OuterJoin,
        // Used by CyriRen.Atlas6.CommonClient (051): a formula's "=" join is an inner join, its "~" join an outer join.
        Relation = InnerJoin, Field = OuterJoin, EqualTo = InnerJoin, Like = OuterJoin,
        // Used by CyriRen.Atlas6.ClientServiceLibrary (048) and Controls.MVM (055): the same joins under short names.
        Inner = InnerJoin, Outer = OuterJoin, Left = OuterJoin
    }
}
