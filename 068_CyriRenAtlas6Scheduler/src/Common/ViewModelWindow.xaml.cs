/*
 * Hosts a view model in a window and ties the window's life to the view model and its
 * ShowDialogParameter. On load and close it sets IsOpen on an IViewPopup data context, and closing
 * also raises the parameter's closed event. Escape closes the window only when a parameter is set
 * and allows it. A data context that is an IViewModelDialog can close the window through
 * CloseRequest. A window sized to both width and height of its content is re-centered once layout
 * has run, and IWindow.Unhide shows it again modally.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Scheduler.Common {
    /// <summary>
    /// Interaction logic for ViewModelWindow.xaml
    /// </summary>
    public partial class ViewModelWindow : IWindow {
        public ViewModelWindow() {
            InitializeComponent();
            KeyDown += OnWindowKeyDown;
            Loaded += OnPopupLoaded;
            Closed += OnPopupClosed;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnPopupClosed(object sender, EventArgs e) {
            (DataContext as IViewPopup)?.Let(d => d.IsOpen = false);
            Parameter?.RaiseClosed();
        }

        private void OnPopupLoaded(object sender, RoutedEventArgs e) {
            (DataContext as IViewPopup)?.Let(d => d.IsOpen = true);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            HandleSizeToContent();
        }

        /// <summary>
        /// Runs only for WidthAndHeight. It records the position and restore size, switches to
        /// Manual sizing, then at Loaded priority restores content sizing and shifts Left and Top
        /// by half the size change so the center stays put. Example: Left 100, recorded width 400,
        /// actual width 600 gives Left 100 + (400 - 600) / 2 = 0.
        /// </summary>
        private void HandleSizeToContent() {
            if (SizeToContent != SizeToContent.WidthAndHeight)
                return;
            var previousSizeToContent = SizeToContent;
            SizeToContent = SizeToContent.Manual;
            var previosTopXPosition = Left;
            var previosTopYPosition = Top;
            var previosWidth = RestoreBounds.Width;
            var previosHeight = RestoreBounds.Height;
            var previousWindowStartupLocation = WindowStartupLocation;
            SizeToContent = SizeToContent.Manual;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
                SizeToContent = previousSizeToContent;
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = previosTopXPosition + (previosWidth - ActualWidth)/2;
                Top = previosTopYPosition + (previosHeight - ActualHeight)/2;
                WindowStartupLocation = previousWindowStartupLocation;
            }));
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape)
                if (Parameter != null && Parameter.IsCloseOnEscape)
                    Close();
        }

        public ShowDialogParameter Parameter { get; set; }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Every new data context that is an IViewModelDialog gets Close subscribed to its
            // CloseRequest.
            if (e.NewValue is IViewModelDialog) ((IViewModelDialog) e.NewValue).CloseRequest += Close;
        }

        void IWindow.Hide() {
            Hide();
        }

        void IWindow.Unhide() {
            // ShowDialog blocks the caller until the window closes again.
            ShowDialog();
        }

        void IWindow.Close() {
            Close();
        }
    }
}
