namespace CyriRen.Atlas6.Common.PCL
{
    public enum ReportInsertType
    {
        /// <summary>
        /// Where inserted output goes in the host document.
        /// </summary>
        CellsVertically, CellsHorisontally, Columns, Rows, OverWrite
    }
}
