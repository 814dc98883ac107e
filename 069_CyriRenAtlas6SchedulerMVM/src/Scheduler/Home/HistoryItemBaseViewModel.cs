using GalaSoft.MvvmLight;
using Humanizer;
using System;
using System.Globalization;
using System.Linq;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home
{
    /**
     * Represents an item in the Home screen history
     */
    public abstract class HistoryItemBaseViewModel : ViewModelBase
    {
        /**
         * Time this history item was last updated. E.g. job run time, workbook refresh time.
         */
        private DateTime? _lastUpdated;
        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                Set(() => LastUpdated, ref _lastUpdated, value);
            }
        }

        /**
         * Title of this entry, usually the job name
         */
        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        /*
         * Time this history item was last updated in a friendly format (e.g. 1 day(s) ago, 10 minute(s) ago, last week, yesterday, 3 days ago). Auto generated from LastUpdated
         */
        private string _lastUpdatedFriendly;
        public string LastUpdatedFriendly
        {
            get
            {
                return _lastUpdatedFriendly;
            }
            set
            {
                Set(() => LastUpdatedFriendly, ref _lastUpdatedFriendly, value);
            }
        }

        /// <summary>
        /// Recomputes LastUpdatedFriendly from LastUpdated against the current clock, so it must be
        /// called again as time passes for the relative text to stay current.
        /// </summary>
        public virtual void Update()
        {
            if (LastUpdated.HasValue)
            {
                // LastUpdated is treated as UTC and compared against local DateTime.Now, so a
                // local-time value can read off by the UTC offset.
                LastUpdatedFriendly = LastUpdated.Humanize(utcDate: true, dateToCompareAgainst: DateTime.Now, culture: CultureInfo.InvariantCulture);
            }
            else
            {
                // A missing time shows as an empty string rather than a placeholder.
                LastUpdatedFriendly = string.Empty;
            }
        }
    }
}
