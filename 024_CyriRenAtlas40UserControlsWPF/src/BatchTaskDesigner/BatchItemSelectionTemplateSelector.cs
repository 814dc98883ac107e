using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace BatchTaskDesigner
{
    /// <summary>
    /// BatchItemSelectionTemplateSelector gives back the correct item on tree view.
    /// </summary>
    public class BatchItemSelectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UploadTemplate { get; set; } //task node...in xaml
        public DataTemplate GroupTemplate { get; set; }  //group node...in xaml

        /// <summary>
        /// override Selecttemplate and give the correct template
        /// </summary>
        /// <param name="item">The item to edit</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only TaskViewModel items get the upload template; every other item, including null,
            // falls through to the group template.
            if (item is TaskViewModel)
            {
                return UploadTemplate;
            }
            return GroupTemplate;

        }
    }
}
