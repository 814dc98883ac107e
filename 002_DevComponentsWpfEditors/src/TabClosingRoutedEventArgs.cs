using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using DevComponents.WpfEditors.TabControlInternal;

namespace DevComponents.WpfEditors
{
    /// <summary>
    ///     Represents an interaction between a user and a TabControl-type control that is cancellable.
    /// </summary>
    public class TabClosingRoutedEventArgs : RoutedEventArgs
    {
        #region Public Fields

        /// <summary>
        /// Sets or gets flag that indicates whether the Closing operation should be cancelled.
        /// </summary>
        public bool Cancel;

        #endregion
        #region Public Methods

        /// <summary>
        /// Constructs an instance of TabClosingRoutedEventArgs.
        /// </summary>
        public TabClosingRoutedEventArgs()
        {
        }

        /// <summary>
        /// Constructs an instance of TabClosingRoutedEventArgs.
        /// </summary>
        public TabClosingRoutedEventArgs(RoutedEvent e)
            : base(e)
        {
        }

        /// <summary>
        /// Constructs an instance of TabClosingRoutedEventArgs.
        /// </summary>
        public TabClosingRoutedEventArgs(RoutedEvent e, object source)
            : base(e, source)
        {
        }

        #endregion
    }
}
