/*
 * Tool window hosting a SaveQueryDialogControl for saving a query. The control gets OnQuerySaved
 * as its callback, which closes the window. Return applies the changes and Escape closes without
 * applying.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class frmSaveQueryDialog : frmBase
    {
        private SaveQueryDialogControl _saveQueryControl;

        public frmSaveQueryDialog(ISavedQueryControlModel saveControlModel, AtlasUserControlBase host)
            : base(host)
        {
            // Width is held at 320 by equal min and max; after SizeToContent the window sizes to
            // its content within these limits, with height at least 220.
            WindowStyle = System.Windows.WindowStyle.ToolWindow;
            MinHeight = 220;
            Height = 235;
            Width = 320;
            MinWidth = 320;
            MaxWidth = 320;
            _saveQueryControl = new SaveQueryDialogControl(host.Client, host.DataConnectionSelected, OnQuerySaved);
            _saveQueryControl.SetSavedQuery(saveControlModel);
            Content = _saveQueryControl;

            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

            Location();

            Title = AtlasLabelResource.GetLabel("@LBL70");

            // Close with Escape, apply with Return
            KeyDown += new KeyEventHandler(SaveDialog_KeyDown);
        }

        private void SaveDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // The two key checks are independent, not else-if, but a key can only match one of
            // them.
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            if (e.Key.Equals(Key.Return))
            {
                _saveQueryControl.ApplyChanges();
            }
        }

        /// <summary>
        /// The result flag is ignored; the window closes whether or not the save succeeded.
        /// </summary>
        private void OnQuerySaved(bool saveOK)
        {
            Close();
        }
    }
}
