using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    /// <summary>
    ///  Layout Interface to hold Action Button Info
    /// </summary>
    public interface IActionCommand
    {
        /// <summary>
        /// Action Command for the Button
        /// </summary>
        ICommand ActionCommand { get; }
    }
}
