namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    /// <summary>
    /// The style inspector shown for one query presentation type (report, chart, matrix ...).
    /// </summary>
    public interface IQueryStyleInspector
    {
    }
}
