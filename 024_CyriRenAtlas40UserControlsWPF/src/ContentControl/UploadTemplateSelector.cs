/*
 * Maps each upload node class to the DataTemplate assigned to its matching property, testing the
 * title, details, column and column-details types in turn.
 */
using System.Windows.Controls;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class UploadTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UploadTitleTemplate { get; set; }
        public DataTemplate UploadDetailTemplate { get; set; }
        public DataTemplate UploadFieldTemplate { get; set; }
        public DataTemplate UploadColumnTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is UploadTitleNode)
            {
                return UploadTitleTemplate;
            }
            if (item is UploadDetailsNode)
            {
                return UploadDetailTemplate;
            }
            if (item is UploadColumnNode)
            {
                return UploadFieldTemplate;
            }
            if (item is UploadColumnDetailsNode)
            {
                return UploadColumnTemplate;
            }
            // Any other item gets no template from this selector.
            return null;
        }
    }
}
