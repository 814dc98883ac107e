using System;
using System.Windows;
using System.Windows.Threading;

namespace CyriRen.Atlas6.ManagementStudio.Classes
{
    /// <summary>
    /// Lets a window shown without ShowDialog paint before the UI thread goes on with other work.
    /// </summary>
    public static class UIElementExtensions
    {
        private static readonly Action EmptyDelegate = delegate { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
