/*
 * Routed redo command for the output-option table control; it is enabled exactly when the
 * calculation text box reports it can redo, and running it calls the control's Event_Redo.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputRedoCommand : CommandModel
    {
        public TableOutputRedoCommand(string text) : base(text)
        { 
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            // The text box's own CanRedo drives enablement, so the command turns off once its redo
            // history is empty.
            e.CanExecute = model.txtOutputCalculation.CanRedo;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            model.Event_Redo();
        }
    }
}
