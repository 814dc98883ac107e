/*
 * Shows a WPF window owned by the native window that hosts a given element, doing the work later
 * on that element's dispatcher.
 */
using System.Windows;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;
using CyriRen.Atlas40.AtlasClientServiceApp;


namespace CyriRen.Atlas40.UserControlsWPF
{
    #region AtlasUserWindowHelper class

    internal static class AtlasUserWindowHelper
    {
        #region public static void ShowChildWindow(System.Windows.FrameworkElement parent, Window child)

        public static void ShowChildWindow(System.Windows.FrameworkElement parent, Window child)
        {
            // BeginInvoke queues the lambda and returns at once, so the child may not be shown yet
            // when this method returns.
            parent.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, 
                new ThreadStart(() =>
                {
                    WindowInteropHelper helper = new WindowInteropHelper(child);
                    // Needs parent to be connected to a presentation source, because FromVisual
                    // returns null otherwise.
                    helper.Owner = ((HwndSource)HwndSource.FromVisual(parent)).Handle;
                    child.Show();
                    return;
                }
            ));
        }

        #endregion

    }

    #endregion
}
