using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.Views.Classes;
using Constants = CyriRen.Atlas6.Designer.DB.MVM.Constants;

namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Adds or edits an enum and its values (AddEditEnumViewModel), hosted in a popup window that
    /// closes with the result the view model sends.
    /// </summary>
    public partial class AddEditEnumView
    {
        public AddEditEnumView()
        {
            InitializeComponent();
            Messenger.Default.Register<bool>(this, Constants.MessageToken.Close_Window_Requested, WindowsManager.CloseWindow);
        }

        /// <summary>
        /// Cancels any pending edit and turns off the new-item row before the view goes away, so no
        /// half-entered enum value row is left behind.
        /// </summary>
        public void Cleanup()
        {
            EnumValueDataGrid.CancelEdit();
            EnumValueDataGrid.CanUserAddRows = false;
            Messenger.Default.Unregister(this);
        }
    }
}
