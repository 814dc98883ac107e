/*
 * Code-behind that ViewModelDataType pairs with ParametersPaneViewModel. It adds no logic beyond
 * loading its XAML in the constructor.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters;

namespace CyriRen.Atlas6.Controls.DocumentProperties.Parameters
{
    /// <summary>
    /// Interaction logic for ParametersPaneView.xaml
    /// </summary>
    [ViewModelDataType(typeof(ParametersPaneViewModel))]
    public partial class ParametersPaneView : UserControl
    {

        public ParametersPaneView()
        {
            InitializeComponent();
        }
    }
}
