/*
 * Code-behind for a date picker that holds its value in SelectedDate and fills a panel with preset
 * buttons (today, tomorrow, next week, next month) that overwrite it when clicked.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Scheduler.Controls
{
    public partial class CalendarDropDown : UserControl
    {
        /// <summary>
        /// DateTime.Now is read once when the property is registered, so every instance starts at
        /// that same moment, time of day included.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(nameof(SelectedDate), typeof(DateTime), typeof(CalendarDropDown),
           new PropertyMetadata(DateTime.Now));
        
        public CalendarDropDown()
        {
            InitializeComponent();

            // Formats date text in the markup for the current culture instead of WPF's default
            // en-US.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        void OnPresetPanelLoaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as StackPanel;
            // Clearing first keeps a repeated Loaded event from doubling the buttons.
            panel.Children.Clear();

            Action<string, Func<DateTime>> addButton = (title, calculateDate) =>
            {
                var button = new Button() { Content = title };
                button.Click += (s, by) =>
                {
                    // The date is computed at click time, not load time, and SetCurrentValue
                    // leaves any binding on SelectedDate in place.
                    SetCurrentValue(SelectedDateProperty, calculateDate());
                };
                panel.Children.Add(button);
            };
            addButton("Today", () => DateTime.Now);
            addButton("Tomorrow", () => DateTime.Now.AddDays(1));
            addButton("Next week", () => DateTime.Now.AddDays(7));
            addButton("Next month", () => DateTime.Now.AddMonths(1));
        }
    }
}
