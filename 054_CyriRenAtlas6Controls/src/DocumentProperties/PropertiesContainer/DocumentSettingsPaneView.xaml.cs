/*
 * Code-behind that ViewModelDataType pairs with DocumentSettingsPaneViewModel. Its constructor
 * only loads the XAML and adds no further logic.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.PropertiesContainer;

namespace CyriRen.Atlas6.Controls.DocumentProperties.PropertiesContainer
{
    [ViewModelDataType(typeof(DocumentSettingsPaneViewModel))]
    public partial class DocumentSettingsPaneView : UserControl
    {
        public DocumentSettingsPaneView()
        {
            InitializeComponent();
        }
    }
}
