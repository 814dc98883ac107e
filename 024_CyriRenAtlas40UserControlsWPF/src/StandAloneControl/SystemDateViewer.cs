/*
 * Builds a small window entirely in code that lists the client's data connection names in a combo
 * box and shows the session date of the selected one in a date picker. Each change of selection
 * reads that connection's date through the client proxy. Apply writes the picked date back and
 * then calls the Abc callback with true. An exception from the write or the callback is logged and
 * shown in a warning box, and the window stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// The Apply button of a stand-alone window was clicked; refresh tells the host to refresh its
    /// document.
    /// </summary>
    public delegate void StandAloneControlApplyButtonClick(bool refresh);

    /// <summary>
    /// Shows the session (system) date of each data connection and lets the user change it.
    /// Apply stores the date through the client service and tells the host to refresh.
    /// </summary>
    public class SystemDateViewer : Window
    {
        private readonly ClientServiceResilientProxy _client;
        private readonly ComboBox _connections = new ComboBox { Margin = new Thickness(4) };
        private readonly DatePicker _systemDate = new DatePicker { Margin = new Thickness(4) };

        public SystemDateViewer(ClientServiceResilientProxy client, string buildNumber)
        {
            _client = client;
            Title = string.Format("Atlas {0}", buildNumber);
            Width = 320;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button apply = new Button { Content = "Apply", Margin = new Thickness(4), MinWidth = 75 };
            Button close = new Button { Content = "Close", Margin = new Thickness(4), MinWidth = 75 };
            apply.Click += (sender, e) => ApplySystemDate();
            close.Click += (sender, e) => Close();

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(apply);
            buttons.Children.Add(close);

            StackPanel panel = new StackPanel();
            panel.Children.Add(_connections);
            panel.Children.Add(_systemDate);
            panel.Children.Add(buttons);
            Content = panel;

            // The handler is hooked after the items are set, and the selection is set last, so
            // choosing index 0 raises SelectionChanged and loads the first connection's date; with
            // no connections the index stays -1 and the picker stays empty.
            _connections.ItemsSource = client.DataConnections().Select(c => c.ConnectionName).ToList();
            _connections.SelectionChanged += (sender, e) => ShowSystemDate();
            _connections.SelectedIndex = _connections.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Called with true only after a write succeeds; when null, Apply still writes the date but
        /// tells no one.
        /// </summary>
        public StandAloneControlApplyButtonClick Abc { get; set; }

        private void ShowSystemDate()
        {
            string connectionName = _connections.SelectedItem as string;
            _systemDate.SelectedDate = connectionName == null ? (DateTime?)null : _client.GetSystemDate(connectionName);
        }

        private void ApplySystemDate()
        {
            string connectionName = _connections.SelectedItem as string;
            // Without both a connection and a date nothing is written and no callback runs.
            if (connectionName == null || _systemDate.SelectedDate == null)
            {
                return;
            }
            try
            {
                _client.SetSystemDate(connectionName, _systemDate.SelectedDate.Value);
                // Reached only if SetSystemDate returned without throwing, so the host refreshes
                // only after the write.
                if (Abc != null)
                {
                    Abc(true);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to set the system date", ex);
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
