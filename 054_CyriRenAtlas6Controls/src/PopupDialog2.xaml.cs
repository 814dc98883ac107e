/*
 * Modal popup window built from a ShowDialogParameter. The static Create reads the parameter to
 * set size limits, size, owner, position, title and view model, and stores the window back into
 * parameter.Window; ShowDialog then shows it modally. While open, the window closes on the close
 * command, on Escape when the parameter allows it, or when the view model raises CloseRequest. It
 * mirrors its open state into an IViewPopup view model and raises the parameter's Closed
 * notification on closing.
 */
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonServiceLocator;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Interaction logic for PopupDialog2.xaml
    /// </summary>
    public partial class PopupDialog2 
        : AtlasWindow
        , IWindow
    {
        #region Constructors

        public PopupDialog2()
        {
            InitializeComponent();
            
            // SystemCommands do nothing unless bound, so this binding is what makes the close
            // command actually close the window.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (d, e) => { Close(); }));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (sender, e) => 
            { // If not handled, then no parent window will be maximize by default
                e.Handled = true;
            }));

            KeyDown += OnWindowKeyDown;

            Loaded += OnPopupLoaded;
            Closed += OnPopupClosed;
            DataContextChanged += OnDataContextChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs after the template is applied so that a dialog sized to WidthAndHeight is
            // re-centred once its content size is known.
            HandleSizeToContent();
        }

        /// <summary>
        /// Only WidthAndHeight auto-sizing is handled. The mode is first set to Manual, then the
        /// position and restore size are captured, and at Loaded priority the mode is restored and
        /// the window moved so its centre stays where the old bounds had it: with Left 100, old
        /// width 400 and new ActualWidth 300, Left becomes 100 + (400 - 300) / 2 = 150.
        /// </summary>
        private void HandleSizeToContent()
        {
            if (SizeToContent != SizeToContent.WidthAndHeight)
            {
                return;
            }

            var previousSizeToContent = SizeToContent;
            SizeToContent = SizeToContent.Manual;

            var previosTopXPosition = Left;
            var previosTopYPosition = Top;
            var previosWidth = RestoreBounds.Width;
            var previosHeight = RestoreBounds.Height;
            var previousWindowStartupLocation = WindowStartupLocation;

            SizeToContent = SizeToContent.Manual;

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                SizeToContent = previousSizeToContent;
                // The startup location is Manual while Left and Top are written, and the previous
                // value is put back afterwards.
                WindowStartupLocation = WindowStartupLocation.Manual;

                Left = previosTopXPosition + (previosWidth - ActualWidth)/2;
                Top = previosTopYPosition + (previosHeight - ActualHeight)/2;

                WindowStartupLocation = previousWindowStartupLocation;
            }));
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes only when a parameter exists and opts in with IsCloseOnEscape.
            if (e.Key == Key.Escape && Parameter != null && Parameter.IsCloseOnEscape)
            {
                Close();
            }
        }

        #endregion

        #region Properties

        public ShowDialogParameter Parameter { get; set; }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dialogViewModel = e.NewValue as IViewModelDialog;
            if (dialogViewModel != null)
            {
                // Lets the view model close this window by raising CloseRequest.
                dialogViewModel.CloseRequest += Close;
            }
        }

        void IWindow.Close()
        {
            base.Close();
        }

        void IWindow.Hide()
        {
            base.Hide();
        }

        void IWindow.Unhide()
        {
            // Unhide shows the window again modally, so this call blocks until it is closed.
            base.ShowDialog();
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // Marks an IViewPopup view model closed before notifying the parameter's listeners, so
            // they already see IsOpen as false.
            var popup = DataContext as IViewPopup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }

            if (Parameter != null)
            {
                Parameter.RaiseClosed();
            }
        }
      
        private void OnPopupLoaded(object sender, RoutedEventArgs e)
        {
            var popup = DataContext as IViewPopup;
            if(popup != null)
            {
                popup.IsOpen = true;
            }
        }

        #endregion

        #region Static

        public static void ShowDialog(ShowDialogParameter parameter)
        {
            Create(parameter).ShowDialog();
        }

        public static PopupDialog2 Create(ShowDialogParameter parameter)
        {
            var viewModel = parameter.ViewModel;
            var dialog = new PopupDialog2();
            dialog.Parameter = parameter;
            parameter.Window = dialog;

            // Set minimum dimensions
            if (parameter.MinWidth != null)
            {
                dialog.MinWidth = parameter.MinWidth.Value;
            }
            var sl = ServiceLocator.Current;
            // The main window becomes the owner when a service locator and an IMainWindow are
            // available; if either is null this step is skipped.
            sl?.GetInstance<IMainWindow>()?.SetWindowOwner(dialog);
            if(parameter.MinHeight != null)
            {
                dialog.MinHeight = parameter.MinHeight.Value;
            }
            
            // Set maximum dimensions
            if (parameter.MaxWidth != null)
            {
                dialog.MaxWidth = parameter.MaxWidth.Value;
            }
            if(parameter.MaxHeight != null)
            {
                dialog.MaxHeight = parameter.MaxHeight.Value;
            }

            if (parameter.TaskPane != null)
            {
                var taskPane = parameter.TaskPane;
                var parentDimensions = taskPane.GetDimensions();
                if (parameter.IsDockBesidePane)
                {
                    // A docked dialog may grow only as tall as the pane, never below 100, and gets
                    // 100 when the pane height is infinite: a pane height of 60 gives 100, and 800
                    // gives 800.
                    dialog.MaxHeight = double.IsInfinity(parentDimensions.Height) ? 100 : Math.Max(100, parentDimensions.Height);
                }

                var hasWidth = parameter.Width != null;
                var hasHeight = parameter.Height != null;

                // If no width or height is specified, then the dialog dimesions will always meet the max parentDimensions
                if (hasWidth)
                {
                    dialog.Width = parameter.Width.Value;
                }
                if (hasHeight)
                {
                    // The requested height is clamped between MinHeight and MaxHeight, so min 0,
                    // max 800 and a request of 900 give 800.
                    dialog.Height = Math.Min(Math.Max(dialog.MinHeight, parameter.Height.Value), dialog.MaxHeight);
                }

                // A missing width takes the pane's width, and a missing height is sized to the
                // content.
                if (!hasWidth && !hasHeight)
                {
                    dialog.SizeToContent = SizeToContent.Height;
                    dialog.Width = parentDimensions.Width;
                }
                else if (hasWidth && !hasHeight)
                {
                    dialog.SizeToContent = SizeToContent.Height;
                }
                else if (!hasWidth && hasHeight)
                {
                    dialog.Width = parentDimensions.Width;
                }
                // Else case where got both width and height, no sizetocontent manipulation needed

                if (!parameter.IsDockBesidePane)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                // Positioning waits for Loaded because placement to the left needs ActualWidth.
                // The dialog's top lines up with the pane's top; beside a left-docked pane it sits
                // 5 units right of the pane, otherwise 5 units left of it, so pane Left 1000 and
                // dialog width 300 give Left 695.
                dialog.Loaded += (d, e) =>
                {
                    if (parameter.IsDockBesidePane)
                    {
                        // Get parentDimensions
                        double left;
                        var padding = 5;
                        var top = parentDimensions.Top;

                        if (taskPane.Dock == PaneDock.Left)
                        {
                            left = parentDimensions.Right + padding;
                        }
                        else
                        {
                            left = parentDimensions.Left - dialog.ActualWidth - padding;
                        }
                        dialog.Top = top;
                        dialog.Left = left;
                    }
                };
            }
            else
            {
                // Without a task pane the dialog is centred and sizes to content along each
                // dimension not given; when neither is given, WidthAndHeight later triggers
                // HandleSizeToContent.
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                var hasWidth = parameter.Width != null;
                var hasHeight = parameter.Height != null;

                if (hasWidth)
                {
                    dialog.Width = parameter.Width.Value;
                }
                if(hasHeight)
                {
                    dialog.Height = parameter.Height.Value;
                }

                if (!hasWidth && !hasHeight)
                {
                    dialog.SizeToContent = SizeToContent.WidthAndHeight;
                }
                else if (hasWidth && !hasHeight)
                {
                    dialog.SizeToContent = SizeToContent.Height;
                }
                else if (!hasWidth && hasHeight)
                {
                    dialog.SizeToContent = SizeToContent.Width;
                }

                dialog.DataContext = viewModel;
            }


            // Set title
            if (!string.IsNullOrEmpty(parameter.Title))
            {
                // An empty or null title keeps the title the window already has.
                dialog.Title = parameter.Title;
            }

            // Setting DataContext subscribes CloseRequest through OnDataContextChanged, and the
            // Loaded and Closed handlers read it to set IsOpen.
            dialog.DataContext = viewModel;

            return dialog;
        }
        #endregion
    }
}
