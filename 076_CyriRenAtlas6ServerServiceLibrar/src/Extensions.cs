namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System;

    /// <summary>
    /// Helpers for values downloaded from HubSpot.
    /// </summary>
    internal static class Extensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// HubSpot gives dates as Unix time in milliseconds; the result is UTC.
        /// </summary>
        internal static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return UnixEpoch.AddMilliseconds(unixTimeStamp);
        }
    }
}
