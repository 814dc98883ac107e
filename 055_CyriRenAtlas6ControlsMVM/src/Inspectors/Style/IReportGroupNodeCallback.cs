/*
 * Lets a report group node ask its host to edit it.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public interface IReportGroupNodeCallback
    {
        void OnEditGroup(ReportGroupNode group);
        IAtlasController Atlas { get; }
    }
}
