namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf
{
    /// <summary>
    /// Identifies when the popup should be shown
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        /// Show popup on left button click
        /// </summary>
        LeftClick,
        /// <summary>
        /// Show popup on right button click
        /// </summary>
        RightClick,
        /// <summary>
        /// Show popup on double click
        /// </summary>
        DoubleClick,

        /// <summary>
        /// Show popup on left or right button click
        /// </summary>
        LeftOrRightClick,

        /// <summary>
        /// Show popup on left or double click
        /// </summary>
        LeftOrDoubleClick,

        /// <summary>
        /// Show popup on middle button click
        /// </summary>
        MiddleClick,

        /// <summary>
        /// On any event
        /// </summary>
        All
    }
}
