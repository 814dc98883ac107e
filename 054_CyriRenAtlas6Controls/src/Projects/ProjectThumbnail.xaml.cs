using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Projects
{
    /// <summary>
    /// The thumbnail of a project (a ProjectViewModel as DataContext): its title over its thumbnail
    /// page's layout at the page's thumbnail size.
    /// </summary>
    public partial class ProjectThumbnail : UserControl
    {
        public ProjectThumbnail()
        {
            InitializeComponent();
        }
    }
}
