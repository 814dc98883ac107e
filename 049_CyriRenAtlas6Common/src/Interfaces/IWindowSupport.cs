namespace CyriRen.Atlas6.Common.Interfaces
{
    /// <summary>
    /// Provides a mechanism for window objects to interact with the parent statemachine 
    /// </summary>
    public interface IWindowSupport 
    {
        /// <summary>
        /// Called by the host object when a request to close the window is made.
        /// Provides the ViewModel an oppertunity to handle the notification and
        /// to indicate whether or not its safe to close this window.
        /// </summary>
        /// <returns>Whether or not it is safe to close this window</returns>
        bool RequestClose();
        /// <summary>
        /// Passes a view event to the ViewModel. paramList holds any event-specific extras and is
        /// an empty array when the caller passes none.
        /// </summary>
        void OnEvent(WindowEventsEnum e, object sender, params object[] paramList);
    }
    /// <summary>
    /// Sets out some common events that may be handled by a a window source - 
    /// generally intended to support MVVM ideology where a view may need to inform the model
    /// of progress. Where this occurs, these are the common events to use for this.
    /// </summary>
    public enum WindowEventsEnum
    {
        /// <summary>
        /// Values are implicit from zero, so reordering changes what each number means.
        /// </summary>
        SelectionChanged,
        WindowLoaded,
        WindowClosing,
        ItemDoubleClick,
        WindowContentRendered
    }
}
