/*
 * Code-behind for a 12-hour time picker that keeps a DateTime Time in step with Hour (1-12),
 * Minute, Second and the IsPM flag. A change to Time is split into the four parts, and a change to
 * any part rebuilds Time from all four on today's date. Guard's isUpdating flag lets each
 * direction run alone, so setting the parts one by one does not rebuild Time from a half-updated
 * set. A panel of preset buttons sets Time relative to the current clock.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Scheduler.Controls
{
    public partial class TimeSelector : UserControl
    {
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(nameof(Time), typeof(DateTime), typeof(TimeSelector),
            new PropertyMetadata(DateTime.Now, (sender, e) => ((TimeSelector)sender).OnTimeChanged(sender, e)));

        /// <summary>
        /// Hour, Minute, Second and IsPM start at 0 and false, and a default raises no change
        /// callback, so they stay there until Time changes.
        /// </summary>
        public static readonly DependencyProperty HourProperty = DependencyProperty.Register(nameof(Hour), typeof(int), typeof(TimeSelector),
            new PropertyMetadata((sender, e) => ((TimeSelector)sender).OnHourChanged(sender, e)));

        public static readonly DependencyProperty MinuteProperty = DependencyProperty.Register(nameof(Minute), typeof(int), typeof(TimeSelector),
            new PropertyMetadata((sender, e) => ((TimeSelector)sender).OnMinuteChanged(sender, e)));

        public static readonly DependencyProperty SecondProperty = DependencyProperty.Register(nameof(Second), typeof(int), typeof(TimeSelector),
            new PropertyMetadata((sender, e) => ((TimeSelector)sender).OnSecondChanged(sender, e)));

        public static readonly DependencyProperty IsPMProperty = DependencyProperty.Register(nameof(IsPM), typeof(bool), typeof(TimeSelector),
            new PropertyMetadata((sender, e) => ((TimeSelector)sender).OnPeriodChanged(sender, e)));
        
        bool isUpdating;

        public TimeSelector()
        {
            InitializeComponent();
        }

        void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        {
            Guard(() =>
            {
                // Maps the 24-hour clock to 12-hour form: 0 becomes 12 AM, 13 becomes 1 PM, and 12
                // stays 12 PM.
                int hour = Time.Hour % 12;
                if (hour == 0) hour = 12;
                SetCurrentValue(HourProperty, hour);
                SetCurrentValue(MinuteProperty, Time.Minute);
                SetCurrentValue(SecondProperty, Time.Second);
                SetCurrentValue(IsPMProperty, Time.Hour >= 12);
            });
        }

        /// <summary>
        /// Converts back to 24-hour form: with IsPM, 3 becomes 15 and 12 stays 12 (noon), and
        /// without it, 12 becomes 0 (midnight) while other hours pass through. An hour above 23
        /// after conversion makes the DateTime constructor throw.
        /// </summary>
        void UpdateTime() 
        {
            Guard(() =>
            {
                int hour = Hour;
                if (IsPM)
                {
                    hour = hour + 12;
                    if (hour == 24) hour = 12;
                }
                else 
                {
                    if (hour == 12) hour = 0;
                }
                // The date always comes from today's clock, so any date Time carried before is
                // replaced, and milliseconds become zero.
                DateTime now = DateTime.Now;
                DateTime time = new DateTime(now.Year, now.Month, now.Day, hour, Minute, Second);
                SetCurrentValue(TimeProperty, time);
            });
        }

        /// <summary>
        /// Skips action if a sync is already running, and clears the flag again once action
        /// returns.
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

        void OnHourChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        {
            UpdateTime();
        }

        void OnMinuteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateTime();
        }

        void OnSecondChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateTime();
        }

        void OnPeriodChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        {
            UpdateTime();
        }

        #region Public Properties

        public DateTime Time
        {
            get { return (DateTime)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// Each get builds a new list: hours 1 through 12, and minutes and seconds 0 through 59.
        /// </summary>
        public static System.Collections.Generic.List<int> HoursSource => Enumerable.Range(1, 12).ToList();
        public static System.Collections.Generic.List<int> MinutesSource => Enumerable.Range(0, 60).ToList();
        public static System.Collections.Generic.List<int> SecondsSource => Enumerable.Range(0, 60).ToList();

        public int Hour
        {
            get { return (int)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        public int Minute
        {
            get { return (int)GetValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        public int Second
        {
            get { return (int)GetValue(SecondProperty); }
            set { SetValue(SecondProperty, value); }
        }

        public bool IsPM
        {
            get { return (bool)GetValue(IsPMProperty); }
            set { SetValue(IsPMProperty, value); }
        }

        #endregion

        /// <summary>
        /// Rebuilds the preset buttons each time the panel loads, clearing first so they are not
        /// added twice. Each button computes its offset from the clock at click time.
        /// </summary>
        void OnPresetPanelLoaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as StackPanel;
            panel.Children.Clear();

            Action<string, Func<DateTime>> addButton = (title, calcTimeFromNow) =>
            {
                var button = new Button() { Content = title };
                button.Click += (s, by) =>
                {
                    // SetCurrentValue updates Time without replacing a binding on it, and
                    // OnTimeChanged then spreads the new value into the parts.
                    SetCurrentValue(TimeProperty, calcTimeFromNow());
                };
                panel.Children.Add(button);
            };
            addButton("Now", () => DateTime.Now);
            addButton("1 minute", () => DateTime.Now.AddMinutes(1));
            addButton("5 minutes", () => DateTime.Now.AddMinutes(5));
            addButton("10 minutes", () => DateTime.Now.AddMinutes(10));
            addButton("15 minutes", () => DateTime.Now.AddMinutes(15));
            addButton("30 minutes", () => DateTime.Now.AddMinutes(30));
            addButton("1 hour", () => DateTime.Now.AddHours(1));
        }
    }
}
