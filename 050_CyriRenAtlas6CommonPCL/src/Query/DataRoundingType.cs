namespace CyriRen.Atlas6.Common.PCL.Query
{
    public enum DataRoundingType
    {
        /// <summary>
        /// The unit that dates are rounded to when grouping; LedgerPeriod uses fiscal periods, and
        /// None leaves dates unrounded.
        /// </summary>
        Day, Week, Month, Quarter, Year, LedgerPeriod, None, Period
    }
}
