// Stand-in for the PowerPoint primary interop assembly: the application's events (EApplication),
// raised by the in-memory host when it makes a presentation or the window's selection changes.
namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Application event signatures for PowerPoint; this part of the stub application raises
    /// NewPresentation and WindowSelectionChange through internal helpers, which call the handlers
    /// at once on the calling thread.
    /// </summary>
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_NewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);

    public interface EApplication_Event
    {
        event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        event EApplication_NewPresentationEventHandler NewPresentation;
        event EApplication_PresentationOpenEventHandler PresentationOpen;
        event EApplication_WindowActivateEventHandler WindowActivate;
        event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    public partial class ApplicationClass
    {
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_NewPresentationEventHandler NewPresentation;
        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_WindowActivateEventHandler WindowActivate;
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;

        internal void OnNewPresentation(Presentation presentation)
        {
            NewPresentation?.Invoke(presentation);
        }

        internal void OnWindowSelectionChange(Selection selection)
        {
            WindowSelectionChange?.Invoke(selection);
        }
    }
}
