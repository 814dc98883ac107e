/*
 * Picks the context menu for a tree node from its view model and the optional view settings passed
 * as a second binding value. Batch nodes get the batch menu only in designer mode. Non-temporary
 * upload tasks get the upload menu in either mode. Every other case gets a collapsed empty menu.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace BatchTaskDesigner
{
    public class BatchTreeViewContextMenuConverter : IMultiValueConverter
    {
        public ContextMenu BatchTaskContextMenu { get; set; }
        public ContextMenu UploadTaskContextMenu { get; set; }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Defaults to designer mode unless exactly two values arrive and the second is a
            // settings object.
            var isDesigner = true;

            //1st value determines what contextmenu to return; 2nd value determines if its in Designer or Executor 
            if (values.Length > 0)
            {
                var taskViewModel = values[0] as ITaskViewModel;
                if (values.Length == 2)
                {
                    var bd = values[1] as BatchTaskSelectionViewSettings;
                    if (bd != null) isDesigner = bd.IsDesigner;
                }

                if (taskViewModel != null)
                {
                    // A batch node outside designer mode skips the upload check and falls through
                    // to the collapsed menu.
                    if (taskViewModel is BatchTaskViewModel)
                    {
                        if (isDesigner)
                        {
                            return BatchTaskContextMenu;
                        }
                    }
                    else if (taskViewModel is TaskViewModel
                             && !((TaskViewModel) taskViewModel).IsTempTask 
                             && ((TaskViewModel)taskViewModel).Task is CyriRen.Atlas40.AtlasCommonClient.BatchUpload.UploadTask)
                    {
                        return UploadTaskContextMenu;
                    }
                }
            }
            // Returns a fresh collapsed menu instead of null, so nodes without a menu show nothing
            // on right-click.
            return new ContextMenu() {Visibility = Visibility.Collapsed};
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
