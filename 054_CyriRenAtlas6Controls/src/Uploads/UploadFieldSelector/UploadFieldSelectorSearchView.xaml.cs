/*
 * Code-behind for the search mode of the upload field selector, a user control that only loads its
 * XAML.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Uploads.UploadFieldSelector
{
    /// <summary>
    /// Interaction logic for UploadFieldSelectorSearchView.xaml
    /// </summary>
    public partial class UploadFieldSelectorSearchView : UserControl
    {
        public UploadFieldSelectorSearchView()
        {
            InitializeComponent();
        }
    }
}
