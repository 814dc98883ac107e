using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// Aspose objects are managed objects with nothing to release, so every wrapper is returned as
    /// given.
    /// </summary>
    public class AsposeLifeTimeManager : ILifeTimeManager, IControlLifeTimeManager
    {
        public IFormulaRange Add(IFormulaRange cell) => cell;

        public IControlRange Add(IControlRange cell) => cell;

        public IControlListObject Add(IControlListObject listObject) => listObject;

        public IControlListColumn Add(IControlListColumn column) => column;

        public void Dispose()
        {
        }
    }
}
