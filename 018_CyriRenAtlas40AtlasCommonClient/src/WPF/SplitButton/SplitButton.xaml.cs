using System.Windows.Controls;

namespace CyriRen.Atlas40.AtlasCommonClient.WPF.SplitButton
{
    /// <summary>
    /// Button that runs its command on a click and offers further actions in its context menu.
    /// </summary>
    public partial class SplitButton : Button
    {
        public SplitButton()
        {
            InitializeComponent();
        }
    }

    public enum SplitButtonMode
    {
        Split,          // Display split button
        Dropdown,       // Display dropdown button only
        Button          // Display button only
    }
}
