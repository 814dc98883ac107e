using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Panes.Builders.DataSourceBrowser
{
    /// <summary>
    /// Shown for DataSourceBrowserViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Panes.Builders.DataSourceBrowser.DataSourceBrowserViewModel))]
    public partial class DataSourceBrowserView : UserControl
    {
        public DataSourceBrowserView()
        {
            InitializeComponent();
        }
    }
}
