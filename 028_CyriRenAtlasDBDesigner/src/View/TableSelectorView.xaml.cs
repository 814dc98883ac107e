/*
 * Table selector view that only loads its XAML; its behaviour comes from the markup and from the
 * ViewBase it derives from.
 */
namespace CyriRen.Atlas.DBDesigner.View {
    using CyriRen.Atlas40.AtlasCommonClient.WPF;
    using CyriRen.Atlas40.AtlasCommon;
    using Infragistics.Windows.DataPresenter;
    using MVM;
    using static MVM.Constants;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TableSelectorView.xaml
    /// </summary>
    public partial class TableSelectorView : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase {
        public TableSelectorView() {
            this.InitializeComponent();
        }
    }
}
