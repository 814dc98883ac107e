/*
 * Holds a wizard page's instructions text and an optional external link with its label. Load
 * copies these in from a MetaData object and UpdateModel writes them back, and both do nothing for
 * a null MetaData. The getters turn null into an empty string, so UpdateModel writes empty strings
 * where Load read nulls.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public class MetaDataViewModel : ViewModelBase
    {
        #region Constants

        private const string DEFAULT_EXTERNAL_LINK_LABEL = "Click for more information...";
        #endregion

        #region Attributes

        private string _instructions;
        /// <summary>
        /// Starts at the default text, so a view model that is never loaded still shows it; Load
        /// replaces it even with null.
        /// </summary>
        private string _externalLinkLabel = DEFAULT_EXTERNAL_LINK_LABEL;

        private string _externalLink;
        #endregion

        #region Input Properties

        public string Instructions
        {
            get { return _instructions ?? string.Empty; }
            set { _instructions = value; }
        }

        public string ExternalLink
        {
            get { return _externalLink ?? string.Empty; }
            set { Set(() => ExternalLink, ref _externalLink, value); }
        }

        public string ExternalLinkLabel
        {
            get { return !string.IsNullOrWhiteSpace(_externalLinkLabel) ? _externalLinkLabel : string.Empty; }
            set { Set(() => ExternalLinkLabel, ref _externalLinkLabel, value); }
        }

        public string DisplayExternalLinkLabel
        {
            get
            {
                // A null or whitespace-only stored label reads as empty through ExternalLinkLabel,
                // so the default text is shown instead.
                if (!string.IsNullOrEmpty(ExternalLinkLabel))
                    return ExternalLinkLabel;
                return DEFAULT_EXTERNAL_LINK_LABEL;
            }
        }

        #endregion

        #region Methods

        public void Load(MetaData metaData)
        {
            if (metaData != null)
            {
                Instructions = metaData.Instructions;
                ExternalLink = metaData.ExternalLink;
                ExternalLinkLabel = metaData.ExternalLinkLabel;
            }
        }

        public void UpdateModel(MetaData metaData)
        {
            if (metaData != null)
            {
                metaData.Instructions = Instructions;
                metaData.ExternalLink = ExternalLink;
                metaData.ExternalLinkLabel = ExternalLinkLabel;
            }
        }

        #endregion
    }
}
