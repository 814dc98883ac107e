/*
 * Preview models for a query's presentation; the formula variant carries only the formula text.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class PresentationPreviewBase : ViewModelBase
    {
    }

    public class FormulaPresentationPreview : PresentationPreviewBase
    {
        public string Formula { get; set; }
    }
}
