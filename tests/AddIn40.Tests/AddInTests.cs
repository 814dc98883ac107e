using System;
using System.Reflection;
using CyriRen.Atlas40.AIBase;
using CyriRen.Atlas40.AIExcel;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddIn40.Tests
{
    /// <summary>
    /// The Excel add-in started as the VSTO host starts it (IEntryPoint on the stand-in, the Excel
    /// application from the host's service provider), its ribbon asked for as the host asks for it,
    /// and a ribbon callback reaching AddInBase and the add-in. Out of the build until 013's AddInBase
    /// builds (it waits for 024's task-pane controls).
    /// </summary>
    public class AddInTests
    {
        private sealed class Host : IServiceProvider
        {
            public readonly Excel.ApplicationClass Excel = new Excel.ApplicationClass();

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(Excel.Application) ? Excel : null;
            }
        }

        private sealed class RibbonUI : IRibbonUI
        {
            public int Invalidated;

            public void Invalidate()
            {
                Invalidated++;
            }

            public void InvalidateControl(string ControlID)
            {
            }
        }

        private sealed class Control : IRibbonControl
        {
            public string Id { get; set; }
            public string Tag { get; set; }
        }

        [Fact]
        public void TheRibbonIsServedAndItsModeCallbackReachesTheAddIn()
        {
            var host = new Host();
            host.Excel.Workbooks.Add();
            var addIn = new ThisAddIn(new ApplicationFactoryClass(), host);
            IEntryPoint entryPoint = addIn;
            entryPoint.Initialize(host);
            entryPoint.InitializeDataBindings();
            entryPoint.FinishInitialization();
            entryPoint.OnStartup();
            var ribbon = (Ribbon)typeof(Microsoft.Office.Tools.AddInBase)
                .GetMethod("CreateRibbonExtensibilityObject", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(addIn, null);
            var ui = new RibbonUI();

            string customUI = ribbon.GetCustomUI("Microsoft.Excel.Workbook");
            ribbon.Ribbon_Load(ui);
            ribbon.Mode_OnAction(new Control { Id = "mode" }, "designerMode", 0);

            Assert.Contains("onAction=\"Balance_OnAction\"", customUI);
            Assert.Equal(AddInMode.Designer, addIn.Mode);
            Assert.Equal(1, ui.Invalidated);
        }
    }
}
