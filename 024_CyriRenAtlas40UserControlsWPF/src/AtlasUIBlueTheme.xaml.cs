/*
 * Code-behind for a resource dictionary whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Markup;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUIBlueTheme : ResourceDictionary
    {
        public AtlasUIBlueTheme()
        {            
            InitializeComponent();
        }
    }
}
