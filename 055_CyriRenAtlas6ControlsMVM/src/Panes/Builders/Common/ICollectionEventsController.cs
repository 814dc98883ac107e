/*
 * Pauses and resumes collection events through a suspend and resume pair.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common
{
    public interface ICollectionEventsController
    {
        void SuspendEvents();

        void ResumeEvents();
    }
}
