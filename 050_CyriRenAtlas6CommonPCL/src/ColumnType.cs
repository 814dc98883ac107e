/*
 * Kinds of report column: an AX field, a calculated field, or computed ranks, running balances and
 * percentages.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ColumnType
    {
        AXField,
        CalculatedField,
        ManagedColumn,
        Rank,
        RunningBalance,
        Percentage,
        // Used by CyriRen.Atlas6.Controls.MVM (055) uploads.
        CustomRow
    }
    
}
