namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// MessageBox Buttons
    /// </summary>
    public enum MessageBoxButtonEnum
    {
        /// <summary>
        /// OK button only
        /// </summary>
        OK = 0,

        /// <summary>
        /// Ok and Cancel button        
        /// </summary>
        OKCancel = 1,

        /// <summary>
        /// Yes, No and Cancel buttons        
        /// </summary>
        YesNoCancel = 3,

        /// <summary>
        /// Yes and No buttons        
        /// </summary>
        YesNo = 4,
    }

    /// <summary>
    /// MessageBox Icon
    /// </summary>
    public enum MessageBoxImageEnum
    {
        /// <summary>
        /// The values match the standard Windows message box icon codes, so a cast maps across
        /// directly.
        /// </summary>
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    /// <summary>
    /// The values match the standard Windows message box results, for example Yes = 6 and No = 7,
    /// so results can be cast across.
    /// </summary>
    public enum MessageBoxResultEnum
    {
        /// <summary>
        /// None is the default value, and it is also what a dialog closed without a choice usually
        /// reports.
        /// </summary>
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
