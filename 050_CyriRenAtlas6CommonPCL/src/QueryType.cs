namespace CyriRen.Atlas6.Common.PCL
{
    public enum QueryType
    {
        /// <summary>
        /// Balance and Report read data; the other members change data or write journals.
        /// </summary>
        Balance, Report, Insert, Replace, Delete, Update, UpdateInsert, JournalHeader, JournalLine, Select
    }
}
