using System.Windows.Controls;

namespace CyriRen.Atlas6.CommonClient.Common.Controls
{
    /// <summary>
    /// The caption text at the top of a view.
    /// </summary>
    public class HeaderText : TextBlock
    {
    }
}
