/*
 * Code-behind for a XAML-defined theme; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUIBlackTheme 
    {
        public AtlasUIBlackTheme()
        {
            InitializeComponent();
        }
    }
}
