using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Shown for SnippetPreviewViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsLibrary.SnippetPreviewViewModel))]
    public partial class SnippetPreviewView : UserControl
    {
        public SnippetPreviewView()
        {
            InitializeComponent();
        }
    }
}
