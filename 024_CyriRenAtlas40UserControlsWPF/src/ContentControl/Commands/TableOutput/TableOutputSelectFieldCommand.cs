/*
 * Routed command that passes the name of the field selected in the fields tree view to the table
 * control's AddSelectedField with true. It is enabled only while the selected tree item is a
 * FieldTreeViewItem.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasClientServiceApp;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputSelectFieldCommand : CommandModel
    {
        public TableOutputSelectFieldCommand(string text) : base(text)
        { 
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            // The is test already fails for null, so having no selection or selecting any other
            // kind of node disables the command.
            if (model.trvFields.SelectedItem != null && model.trvFields.SelectedItem is FieldTreeViewItem)           
                e.CanExecute = true;
            else
                e.CanExecute = false;

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            FieldTreeViewItem f = model.trvFields.SelectedItem as FieldTreeViewItem;
            // Only the field's Name reaches the control, and the flag here is true.
            model.AddSelectedField(f.Field.Name, true);
 
        }
    }
}
