
/*
 * Declares the capability flags that a chart options host reports for its chart.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public interface INewChartOptionsCallback
    {
        bool CanCombineData { get; }
        bool CanShowMajorLines { get; }
        bool CanUseSpline { get; }
        bool HasAxisStyleOptions { get; }
}
}
