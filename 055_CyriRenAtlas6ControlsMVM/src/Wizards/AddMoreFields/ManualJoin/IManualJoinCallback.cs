/*
 * Declares the host contract for manual joins: Atlas, the connection name, and JoinTable, which
 * takes source and target fields plus join and fetch modes.
 */
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields.ManualJoin
{
    public interface IManualJoinCallback
    {
        IAtlasController Atlas { get; }
        string Connection { get; }

        void JoinTable(TableInfo sourceTable, string sourceField, Entity targetTable, string targetField, CyriRen.Atlas6.Common.PCL.DataSourceJoinMode join, CyriRen.Atlas6.Common.PCL.DataSourceFetchMode fetch);
    }
}
