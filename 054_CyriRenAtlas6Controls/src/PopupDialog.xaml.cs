using System;
using System.Windows;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// A plain modal window showing its DataContext through the view bound to the view model's
    /// type; a dialog view model closes it by raising CloseRequest.
    /// </summary>
    public partial class PopupDialog : AtlasWindow
    {
        public PopupDialog()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldDialog = e.OldValue as IViewModelDialog;
            if (oldDialog != null)
                oldDialog.CloseRequest -= Close;
            var newDialog = e.NewValue as IViewModelDialog;
            if (newDialog != null)
                newDialog.CloseRequest += Close;
        }
    }
}
