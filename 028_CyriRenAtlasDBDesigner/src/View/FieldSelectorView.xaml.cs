/*
 * Code-behind for the field selector view, which the relationship view shows modally after setting
 * the entity name on the shared view model.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for FieldSelectorView.xaml
    /// </summary>
    public partial class FieldSelectorView : CyriRen.Atlas40.AtlasCommonClient.WPF.ViewBase
    {
        public FieldSelectorView()
        {
            InitializeComponent();
        }
    }
}
