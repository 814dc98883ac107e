/*
 * Narrows the inherited Range to IAsposeRange by hiding it with new.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Excel;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    public interface IAsposeName : IName
    {
        new IAsposeRange Range { get; }
    }
}
