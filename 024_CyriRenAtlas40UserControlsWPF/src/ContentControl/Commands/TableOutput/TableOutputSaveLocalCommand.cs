/*
 * Governs the local-save routed command on the output-option table control. It is enabled only
 * when the file name box has text, and each enablement query also rewrites the save menu item's
 * tooltip to show or clear the reason. Running it calls the control's Event_SaveLocal.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputSaveLocalCommand : CommandModel
    {
        public TableOutputSaveLocalCommand(string text) : base(text)
        { 
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            if (model.txtFileName.Text != string.Empty && model.txtFileName.Text != null)
            {
                e.CanExecute = true;
                // Clearing the tooltip removes the empty-name hint once a name has been typed.
                model.miSave.ToolTip = "";                
            }
            else
            {
                e.CanExecute = false;
                model.miSave.ToolTip = "File name cannot be empty";
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            model.Event_SaveLocal();
        }
    }
}
