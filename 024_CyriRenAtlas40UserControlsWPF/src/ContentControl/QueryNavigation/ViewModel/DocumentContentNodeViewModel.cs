/*
 * Wraps a DocumentContent as a tree node view model and pairs it with a display label; the content
 * is fixed at construction, while Label stays settable and raises no change notification.
 */
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel
{
    /// <summary>
    /// Metadata for each document content
    /// </summary>
    public class DocumentContentNodeViewModel : NodeViewModel
    {
        private readonly DocumentContent _content;

        public DocumentContent Content
        {
            get { return _content; }
        }

        public DocumentContentNodeViewModel(string label, DocumentContent content)
        {
            _content = content;
            Label = label;
        }

        public string Label { get; set; }
    }
}
