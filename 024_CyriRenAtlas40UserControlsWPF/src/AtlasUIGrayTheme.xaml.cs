using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Resources of the silver (gray) Office theme.
    /// </summary>
    public partial class AtlasUIGrayTheme : ResourceDictionary
    {
        public AtlasUIGrayTheme()
        {
            InitializeComponent();
        }
    }
}
