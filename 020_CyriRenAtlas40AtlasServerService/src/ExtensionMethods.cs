using System;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Keep the UI refreshing - multi threaded application can sometimes prevent this
/// </summary>
namespace CyriRen.Atlas40.AtlasServerServiceApp
{
    /// <summary>
    /// Extension methods used by the dialogs to force a repaint while work holds the UI thread.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// This method is an extension used to refresh any WPF UI element.
        /// </summary>
        /// <param name="uiElement">Any WPF UI element</param>
        public static void Refresh(this UIElement uiElement)
        {
            // Invoking an empty delegate at Render priority blocks until pending layout and render
            // work queued ahead of it has run, so the bar repaints mid-operation.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// An empty method delegate to be passed to the dispatcher.
        /// </summary>
        private static Action EmptyDelegate = delegate { };
    }
}
