namespace Quartz
{
 
    /// <summary>
    /// Week of the month on which a schedule fires.
    /// </summary>
    public enum WeekOfMonthEnum
    {
        /// <summary>
        /// The first week of the month.
        /// </summary>
        First = 0,

        /// <summary>
        /// The second week of the month.
        /// </summary>
        Second = 1,

        /// <summary>
        /// The third week of the month.
        /// </summary>
        Third = 2,

        /// <summary>
        /// The fourth week of the month.
        /// </summary>
        Fourth = 3,

        /// <summary>
        /// The last week of the month.
        /// </summary>
        Last = 4
    }
}
