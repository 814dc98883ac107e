/*
 * WPF control with no logic beyond its constructor, which loads the XAML; the attribute names
 * SnippetsDirectorySelectorViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SnippetsDirectorySelectorView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SnippetsDirectorySelectorViewModel))]
    public partial class SnippetsDirectorySelectorView : UserControl
    {
        public SnippetsDirectorySelectorView()
        {
            InitializeComponent();
        }
    }
}
