/*
 * Narrows the inherited Worksheet to IAsposeWorksheet by hiding it with new.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Excel;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    public interface IAsposeRange : IRange
    {
        new IAsposeWorksheet Worksheet { get; }
    }
}
