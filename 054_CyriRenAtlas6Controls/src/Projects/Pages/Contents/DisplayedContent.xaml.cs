/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    /// <summary>
    /// Interaction logic for DisplayedContent.xaml
    /// </summary>
    public partial class DisplayedContent : UserControl
    {
        public DisplayedContent()
        {
            InitializeComponent();
        }
    }
}
