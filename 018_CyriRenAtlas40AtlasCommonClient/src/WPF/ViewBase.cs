using System.Windows.Controls;

namespace CyriRen.Atlas40.AtlasCommonClient.WPF
{
    /// <summary>
    /// Base of the views (user controls) of the client programs.
    /// </summary>
    public class ViewBase : UserControl
    {
    }
}
