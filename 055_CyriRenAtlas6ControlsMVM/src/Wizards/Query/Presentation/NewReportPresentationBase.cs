/*
 * Abstract base shared by the report and matrix presentations.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public abstract class NewReportPresentationBase : NewPresentationBase
    {
        protected NewReportPresentationBase()
        {
        }
    }
}
