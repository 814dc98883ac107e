/*
 * Routed command tied to a range-field content control: it is enabled only while that control
 * reports a valid data connection, and executing it calls the control's RemoveFieldEvent.
 */
using System.Windows.Input;

using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand
{
    public class ViewShowSystemNamesCommand : CommandModel
    {
        public ViewShowSystemNamesCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlRangeField applicationObject = sender as AtlasUserContentControlRangeField;
            if (applicationObject != null)
            {
                // For any other sender CanExecute is left at its default.
                e.CanExecute = applicationObject.DataConnectionValid;
            }

            // Marked handled in every case, so the query never routes further up the tree.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlRangeField applicationObject = sender as AtlasUserContentControlRangeField;
            if (applicationObject != null)
            {
                applicationObject.RemoveFieldEvent();
            }
        }
    }
}
