/*
 * Code-behind for a toolbar control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.DesktopClient.Shared.ContentToolbars
{
    public partial class TextContentFormatToolBar : UserControl
    {
        public TextContentFormatToolBar()
        {
            InitializeComponent();
        }
    }
}
