/*
 * Window for picking a label that closes itself once a selected label is sent on either of two
 * messenger tokens. When it closes, it drops its subscriptions and clears the shared
 * label-selector view model.
 */
using GalaSoft.MvvmLight.Messaging;
using static CyriRen.Atlas.DBDesigner.MVM.Constants;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows;
using System.Windows.Controls;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for LabelSelector.xaml
    /// </summary>
    public partial class LabelSelector : Window
    {
        public LabelSelector()
        {
            InitializeComponent();
            Messenger.Default.Register(this, MessageToken.SendSelectedLabelItem, (MVM.Model.Label label) => Close());
            Messenger.Default.Register(this, MessageToken.SendSelectedLabelItemToPropertiesExplorer, (MVM.Model.Label label) => Close());
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unregistering here stops the closed window from receiving later label messages and
            // calling Close again.
            Messenger.Default.Unregister(this);
            ViewModelLocator.ClearLabelSelectorViewModel();
        }
    }
}
