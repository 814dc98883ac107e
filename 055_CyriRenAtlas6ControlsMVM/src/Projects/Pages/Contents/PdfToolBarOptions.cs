/*
 * Holds the on/off switches of a PDF viewer toolbar, each raising change notification through Set.
 * FromModel copies every switch from a PdfContent, and BuildModel writes every switch back into
 * one, so saving and then loading gives the same values. PdfContentViewModel calls both methods
 * while converting its document.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class PdfToolBarOptions : ViewModelNodeBase
    {
        public bool IsPrintEnabled
        {
            get { return _isPrintEnabled; }
            set { Set(() => IsPrintEnabled, ref _isPrintEnabled, value); }
        }

        public bool IsPageButtonsEnabled
        {
            get { return _isPageButtonsEnabled; }
            set { Set(() => IsPageButtonsEnabled, ref _isPageButtonsEnabled, value); }
        }

        public bool IsPageNumberEnabled
        {
            get { return _isPageNumberEnabled; }
            set { Set(() => IsPageNumberEnabled, ref _isPageNumberEnabled, value); }
        }

        public bool IsZoomEnabled
        {
            get { return _isZoomEnabled; }
            set { Set(() => IsZoomEnabled, ref _isZoomEnabled, value); }
        }

        public bool IsFitModeEnabled
        {
            get { return _isFitModeEnabled; }
            set { Set(() => IsFitModeEnabled, ref _isFitModeEnabled, value); }
        }

        public bool IsSelectionModeEnabled
        {
            get { return _isSelectionModeEnabled; }
            set { Set(() => IsSelectionModeEnabled, ref _isSelectionModeEnabled, value); }
        }

        public void FromModel(PdfContent content)
        {
            // Every switch is overwritten, so the stored values replace the defaults of true.
            IsPageButtonsEnabled = content.IsPageButtonsEnabled;
            IsFitModeEnabled = content.IsFitModeEnabled;
            IsPageNumberEnabled = content.IsPageNumberEnabled;
            IsPrintEnabled = content.IsPrintEnabled;
            IsSelectionModeEnabled = content.IsSelectionModeEnabled;
            IsZoomEnabled = content.IsZoomEnabled;
        }

        public void BuildModel(PdfContent content)
        {
            // Fills the given model rather than creating one, so the caller supplies the other
            // PdfContent fields.
            content.IsPageButtonsEnabled = IsPageButtonsEnabled;
            content.IsFitModeEnabled = IsFitModeEnabled;
            content.IsPageNumberEnabled = IsPageNumberEnabled;
            content.IsPrintEnabled = IsPrintEnabled;
            content.IsSelectionModeEnabled = IsSelectionModeEnabled;
            content.IsZoomEnabled = IsZoomEnabled;
        }

        /// <summary>
        /// All switches start on, which is the state a PdfContentViewModel has before FromModel
        /// runs.
        /// </summary>
        private bool _isFitModeEnabled = true;
        private bool _isPageButtonsEnabled = true;
        private bool _isPageNumberEnabled = true;
        private bool _isPrintEnabled = true;
        private bool _isSelectionModeEnabled = true;
        private bool _isZoomEnabled = true;
    }
}
