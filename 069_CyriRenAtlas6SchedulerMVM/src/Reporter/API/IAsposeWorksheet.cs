using CyriRen.Atlas6.CommonClient.AddIn.Excel;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// A worksheet of the Aspose-backed workbook.
    /// </summary>
    public interface IAsposeWorksheet : IWorksheet
    {
        Aspose.Cells.Worksheet Worksheet { get; }
    }
}
