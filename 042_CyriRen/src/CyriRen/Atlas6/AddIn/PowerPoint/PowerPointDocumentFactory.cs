/*
 * Tracks every presentation open in PowerPoint by wrapping each one in a
 * PresentationDocumentWrapper that shares the add-in's custom task panes. Enable wraps the
 * presentations already open and subscribes to open, new and window-activate events. Disable
 * reverses this and closes the tracked documents. On Office 2007 each of these events hides all
 * custom task panes.
 */
using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;


namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public class PowerPointDocumentFactory : DocumentFactoryBase<Presentation, PresentationDocumentWrapper>
    {
        #region Constructor

        public PowerPointDocumentFactory(Application application, CustomTaskPaneCollection customTaskPanes)
        {
            CustomTaskPanes = customTaskPanes;
            Application = application;
        }
        #endregion

        #region Properties

        /// <summary>
        /// PowerPoint application whose events are subscribed in Enable and released in Disable.
        /// </summary>
        private Application Application { get; set; }

        private CustomTaskPaneCollection CustomTaskPanes { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tracks the presentations already open and those PowerPoint opens or makes from now on.
        /// </summary>
        public override void Enable()
        {
            // Presentations already open when Enable runs get no PresentationOpen event, so they
            // are wrapped here.
            foreach (Presentation presentation in Application.Presentations)
            {
                Add(presentation, new PresentationDocumentWrapper(presentation, CustomTaskPanes));
            }
            Application.PresentationOpen += OnPresentationOpen;
            Application.NewPresentation += OnNewPresentation;
            Application.WindowActivate += OnWindowActivate;
        }

        public override void Disable()
        {
            Application.PresentationOpen -= OnPresentationOpen;
            Application.NewPresentation -= OnNewPresentation;
            Application.WindowActivate -= OnWindowActivate;
            // Handlers are removed before the documents are closed, so the events no longer add
            // new wrappers once teardown has started.
            CloseAndDisposeDocuments();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the Office2007 version counts as MDI. Every other version, including unknown ones,
        /// gives false.
        /// </summary>
        private bool IsMDI
        {
            get
            {
                switch (GetOfficeVersion())
                {
                    case OfficeVersion.Office2007:
                        return true;

                    case OfficeVersion.Office2010:
                        return false;

                    case OfficeVersion.Office2013:
                        return false;

                    default:
                        return false;
                }
            }
        }

        private void OnWindowActivate(Presentation presentation, DocumentWindow window)
        {
            OnActivePresentationChanged();
        }

        private void OnPresentationOpen(Presentation presentation)
        {
            Add(presentation, new PresentationDocumentWrapper(presentation, CustomTaskPanes));
            OnActivePresentationChanged();
        }

        private void OnNewPresentation(Presentation presentation)
        {
            Add(presentation, new PresentationDocumentWrapper(presentation, CustomTaskPanes));
            OnActivePresentationChanged();
        }

        /// <summary>
        /// Exposes the PowerPoint version string to the base class.
        /// </summary>
        protected override string ApplicationVersion
        {
            get { return Application.Version; }
        }

        /// <summary>
        /// In MDI mode all custom task panes are hidden whenever the active presentation may have
        /// changed. Nothing happens in other versions.
        /// </summary>
        private void OnActivePresentationChanged()
        {
            if (IsMDI)
            {
                foreach (var panel in CustomTaskPanes)
                {
                    panel.Visible = false;
                }
            }
        }
        #endregion
    }
}
