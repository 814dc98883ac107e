/*
 * Two command models for the upload designer. Each is enabled only while the designer reports a
 * valid data connection, and each calls a designer method when run. The properties command shows
 * column properties when an upload column node is selected in the tree, and template title
 * properties otherwise. Both do nothing unless the sender is the upload designer.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Shows the properties of the selected column, or of the template when no column is
    /// selected. Gated only on the data connection.
    /// </summary>
    public class UploadDesignerPropertiesCommand : CommandModel
    {
        public UploadDesignerPropertiesCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var designer = sender as AtlasUserContentControlDataUploadDesigner;
            if (designer != null)
            {
                e.CanExecute = designer.DataConnectionValid;
            }
            // Handled is set even when the sender is not the designer, so routing stops here and
            // CanExecute keeps its unchanged value.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var designer = sender as AtlasUserContentControlDataUploadDesigner;
            if (designer != null)
            {
                // A null selection or any other node type falls through to the title properties.
                if (designer.trvUpload.SelectedItem is UploadColumnNode)
                {
                    designer.ShowProperties_ColumnProperties();
                }
                else
                {
                    designer.ShowProperties_UploadTitle();
                }
            }
        }
    }

    /// <summary>
    /// Opens the field picker of the upload template. Gated only on the data connection.
    /// </summary>
    public class UploadDesignerAddRemoveFieldsCommand : CommandModel
    {
        public UploadDesignerAddRemoveFieldsCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var designer = sender as AtlasUserContentControlDataUploadDesigner;
            if (designer != null)
            {
                e.CanExecute = designer.DataConnectionValid;
            }
            // As with the properties command, routing stops here for any sender.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var designer = sender as AtlasUserContentControlDataUploadDesigner;
            if (designer != null)
            {
                designer.AddRemoveField();
            }
        }
    }
}
