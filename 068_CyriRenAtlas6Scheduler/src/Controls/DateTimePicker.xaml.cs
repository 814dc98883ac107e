/*
 * Code-behind for a picker that keeps one full DateTime in step with two editable halves:
 * SelectedDate carries the day and SelectedDateTime carries the time of day. A change to DateTime
 * is split into both halves, and a change to either half is recombined into DateTime. Every sync
 * runs inside Guard, whose isUpdating flag stops the writes made during a sync from starting the
 * reverse sync.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Scheduler.Controls
{
    /// <summary>
    /// Interaction logic for DateTimePicker.xaml
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(nameof(DateTime), typeof(DateTime), typeof(DateTimePicker), 
            new PropertyMetadata(DateTime.Now, (sender, e) => ((DateTimePicker)sender).OnDateTimeChanged(sender, e)));

        /// <summary>
        /// With no default given, SelectedDate and SelectedDateTime start as default(DateTime).
        /// Their callbacks do not run for that default, so they only follow DateTime after its
        /// first change.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(nameof(SelectedDate), typeof(DateTime), typeof(DateTimePicker),
            new PropertyMetadata((sender, e) => ((DateTimePicker)sender).OnDateChanged(sender, e)));

        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register(nameof(SelectedDateTime), typeof(DateTime), typeof(DateTimePicker),
            new PropertyMetadata((sender, e) => ((DateTimePicker)sender).OnTimeChanged(sender, e)));
        
        bool isUpdating;

        public DateTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs action only when no sync is already in progress, so the change callbacks that
        /// action's own writes raise return at once.
        /// </summary>
        void Guard(Action action) 
        {
            if (!isUpdating) 
            {
                isUpdating = true;
                action();
                isUpdating = false;
            }
        }

        public string Test => "Binding Working";

        #region 

        void OnDateTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Guard(() =>
            {
                DateTime time = DateTime;
                SetCurrentValue(SelectedDateProperty, new DateTime(time.Year, time.Month, time.Day));
                SetCurrentValue(SelectedDateTimeProperty, time);
            });
        }

        void OnDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        {
            UpdateDateTime();
        }

        void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        { 
            UpdateDateTime();
        }

        void UpdateDateTime() 
        {
            Guard(() =>
            {
                DateTime date = SelectedDate;
                DateTime time = SelectedDateTime;
                // Only the hour, minute and second of SelectedDateTime are used, so milliseconds
                // are dropped: a day paired with a time of 14:30:15.500 becomes that day at
                // 14:30:15.
                DateTime dateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
                SetCurrentValue(DateTimeProperty, dateTime);
            });
        }

        #endregion;

        #region Public Properties

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        public DateTime SelectedDate 
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public DateTime SelectedDateTime
        {
            get { return (DateTime)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        #endregion
    }
}
