/*
 * Code-behind for the inherited-type add/edit view; the constructor only loads the XAML-defined
 * layout, so all behavior comes from the markup and its bindings.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for AddEditInheritedTypeView.xaml
    /// </summary>
    public partial class AddEditInheritedTypeView : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase
    {
        public AddEditInheritedTypeView()
        {
            InitializeComponent();
        }
    }
}
