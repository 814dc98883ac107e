/*
 * Lets a report column node ask its host to edit it.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public interface IReportColumnNodeCallback
    {
        void OnEditColumn(ReportColumnNode column);
        IAtlasController Atlas { get; }
    }
}
