/*
 * Code-behind that ViewModelDataType pairs with LocalTableCacheInspectorViewModel. Its constructor
 * only loads the XAML and adds nothing else.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Inspectors.Cache;

namespace CyriRen.Atlas6.Controls.Inspectors.CacheInspector
{
    [ViewModelDataType(typeof(LocalTableCacheInspectorViewModel))]
    public partial class LocalTableCacheInspectorView : UserControl
    {
        public LocalTableCacheInspectorView()
        {
            InitializeComponent();
        }
    }
}
