using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.Views.Classes;
using Constants = CyriRen.Atlas6.Designer.DB.MVM.Constants;

namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Adds or edits an inherited type (AddEditInheritedTypeViewModel), hosted in a popup window
    /// that closes with the result the view model sends.
    /// </summary>
    public partial class AddEditInheritedTypeView
    {
        public AddEditInheritedTypeView()
        {
            InitializeComponent();
            Messenger.Default.Register<bool>(this, Constants.MessageToken.Close_Window_Requested, WindowsManager.CloseWindow);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
        }
    }
}
