/*
 * Code-behind that ViewModelDataType pairs with CacheQueryProperties. Its constructor only loads
 * the XAML, and the class adds no other logic.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Inspectors.Cache;


namespace CyriRen.Atlas6.Controls.Inspectors.CacheInspector
{
    /// <summary>
    /// Interaction logic for CacheQueryPropertiesView.xaml
    /// </summary>
    [ViewModelDataType(typeof(CacheQueryProperties))]
    public partial class CacheQueryPropertiesView : UserControl
    {
        public CacheQueryPropertiesView()
        {
            InitializeComponent();
        }
    }
}
