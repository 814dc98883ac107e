/*
 * Code-behind for a user control that asks for confirmation before running a command. The element
 * named ToggleButtonPopup shows a pane built from PaneContent and PaneContentTemplate, and both
 * the OK and cancel handlers close it. Title, OkButtonLabel and OkCommand are dependency
 * properties so callers can bind them, and OkCommand is read at the moment of the click.
 */
using CyriRen.Atlas6.CommonClient.Common.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas6.Scheduler.Controls
{
    /// <summary>
    /// Interaction logic for ButtonWithConfirmation.xaml
    /// </summary>
    public partial class ButtonWithConfirmation : UserControl
    {
        /// <summary>
        /// Title defaults to an empty string and OkButtonLabel to "OK", while PaneContent,
        /// PaneContentTemplate and OkCommand default to null.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ButtonWithConfirmation), new PropertyMetadata(""));
        public static readonly DependencyProperty PaneContentProperty = DependencyProperty.Register(nameof(PaneContent), typeof(object), typeof(ButtonWithConfirmation), new PropertyMetadata());
        public static readonly DependencyProperty PaneContentTemplateProperty = DependencyProperty.Register(nameof(PaneContentTemplate), typeof(DataTemplate), typeof(ButtonWithConfirmation), new PropertyMetadata());
        public static readonly DependencyProperty OkCommandProperty = DependencyProperty.Register(nameof(OkCommand), typeof(ICommand), typeof(ButtonWithConfirmation), new PropertyMetadata());
        public static readonly DependencyProperty OkButtonLabelProperty = DependencyProperty.Register(nameof(OkButtonLabel), typeof(string), typeof(ButtonWithConfirmation), new PropertyMetadata("OK"));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object PaneContent
        {
            get { return GetValue(PaneContentProperty); }
            set { SetValue(PaneContentProperty, value); }
        }

        public DataTemplate PaneContentTemplate
        {
            get { return (DataTemplate)GetValue(PaneContentTemplateProperty); }
            set { SetValue(PaneContentTemplateProperty, value); }
        }

        public ICommand OkCommand
        {
            get { return (ICommand)GetValue(OkCommandProperty); }
            set { SetValue(OkCommandProperty, value); }
        }

        public string OkButtonLabel
        {
            get { return (string)GetValue(OkButtonLabelProperty); }
            set { SetValue(OkButtonLabelProperty, value); }
        }

        public ButtonWithConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the popup without touching OkCommand.
        /// </summary>
        void OnUserCancel(object sender, RoutedEventArgs e)
        {
            ToggleButtonPopup.IsOpen = false;
        }
        
        /// <summary>
        /// Runs OkCommand with a null parameter only if it is set and CanExecute(null) returns
        /// true. It then closes the popup whether or not the command ran, so an unset or disabled
        /// command still dismisses the pane.
        /// </summary>
        void OnUserOk(object sender, RoutedEventArgs routedEventArgs)
        {
            ICommand command = OkCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            ToggleButtonPopup.IsOpen = false;
        }
    }
}
