namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Base of the content controls shown in the right-hand work space.
    /// </summary>
    public class AtlasBaseRightWorkSpaceUserContentControl : System.Windows.Controls.UserControl
    {
    }
}
