using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Shown for SnippetsLibrarySelectorPaneViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsLibrary.SnippetsLibrarySelectorPaneViewModel))]
    public partial class SnippetsLibrarySelectorPaneView : UserControl
    {
        public SnippetsLibrarySelectorPaneView()
        {
            InitializeComponent();
        }
    }
}
