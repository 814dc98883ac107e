namespace CyriRen.Atlas6.Common.PCL
{
    public enum ReportInsertType
    {
        /// <summary>
        /// Where inserted output goes in the host document.
        /// </summary>
        CellsVertically, CellsHorisontally, Columns, Rows, OverWrite,
        // Used by CyriRen.Atlas6.CommonClient (051).
        ShiftTableDown = Rows, ShiftTableRight = Columns, ShiftCellsRight = CellsHorisontally,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        Merge
    }
}
