namespace CyriRen.Atlas40.UserControlsWPF.Common.ViewModel
{
    /// <summary>
    /// A tree node the user can tick.
    /// </summary>
    public interface ICheckable
    {
        bool IsChecked { get; set; }
    }

    /// <summary>
    /// Told when one of its checkable nodes is ticked or unticked.
    /// </summary>
    public interface ICheckChangeManager
    {
        void OnCheckChanged(ICheckable target);
    }
}
