/*
 * One grouping level of a report or matrix, holding the output column it groups by.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReportGroup : GalaSoft.MvvmLight.ViewModelBase
    {
        public IOutputField Column { get; set; }

        public NewReportGroup()
        {
        }
    }
}
