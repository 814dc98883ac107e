/*
 * Code-behind for the inherited-type selector view; the constructor only loads the XAML-defined
 * layout, and all behavior comes from the markup and its bindings.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for InheritedTypeSelectorView.xaml
    /// </summary>
    public partial class InheritedTypeSelectorView : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase
    {
        public InheritedTypeSelectorView()
        {
            InitializeComponent();
        }
    }
}
