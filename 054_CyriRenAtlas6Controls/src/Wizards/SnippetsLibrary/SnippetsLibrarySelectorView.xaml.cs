using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Shown for SnippetsLibrarySelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsLibrary.SnippetsLibrarySelectorViewModel))]
    public partial class SnippetsLibrarySelectorView : UserControl
    {
        public SnippetsLibrarySelectorView()
        {
            InitializeComponent();
        }
    }
}
