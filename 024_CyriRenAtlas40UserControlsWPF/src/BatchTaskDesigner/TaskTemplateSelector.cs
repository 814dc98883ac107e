/*
 * Chooses a data template for a tree item by its view-model type and task type. Action tasks get
 * ActionTemplate and upload tasks get UploadTemplate. Batch view models get BatchTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace BatchTaskDesigner
{
    public class TaskTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BatchTemplate { get; set; }
        public DataTemplate UploadTemplate { get; set; }
        public DataTemplate ActionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var t = item as TaskViewModel;
            if ( t != null )
            {
                var task = t.Task;
                if (task is ActionTask)
                {
                    return ActionTemplate;
                }
                // A TaskViewModel whose task is neither kind, or is null, falls through to null.
                // The batch check is then skipped, because it sits in the else branch.
                if (task is UploadTask)
                {
                    return UploadTemplate;
                }
            }
            else
            {
                var bt = item as BatchTaskViewModel;
                if ( bt != null)
                {
                    return BatchTemplate;
                }
            }
            return null;
        }
    }
}
