using System.Windows;

namespace CyriRen.Atlas6.Scheduler
{
    /// <summary>
    /// A modal error message with its details (such as a stack trace) below it.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }

        public static void Show(string message, string title, string details)
        {
            var window = new ErrorWindow { Title = title };
            window.MessageText.Text = message;
            window.DetailsText.Text = details;
            window.ShowDialog();
        }
    }
}
