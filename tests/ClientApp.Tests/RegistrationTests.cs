using System;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Client.Shared.Registration;
using CyriRen.Atlas6.Common.Config;
using Microsoft.Win32;
using Xunit;

namespace ClientApp.Tests
{
    public class RegistrationTests
    {
        private static string[] ExcelOptions()
        {
            using (RegistryKey options = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Excel\Options\"))
            {
                return options == null ? new string[0] : options.GetValueNames().Where(n => n.StartsWith("OPEN")).Select(n => (string)options.GetValue(n)).ToArray();
            }
        }

        private static object ExcelAddIn(string name)
        {
            using (RegistryKey addIn = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\AddIns\CyriRen.Atlas6\"))
            {
                // Value names are case-insensitive in Windows' registry (047 writes LoadBehavior as
                // LOADBEHAVIOR); Mono's compares them exactly.
                return addIn == null ? null : addIn.GetValue(addIn.GetValueNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) ?? name);
            }
        }

        // Read under the key names 047 writes them (with the trailing backslash): Mono's registry keeps
        // unflushed values per key name.

        /// <summary>
        /// What LoginViewModel does to Office on log-on (Register.AddInsAndAutomation with the add-ins
        /// the user's groups allow) and on log-off (Register.AddInsLoadBehaviour(false)), in Mono's
        /// registry; the add-in's manifest is where the client's installation puts it (a Windows path,
        /// one file name here).
        /// </summary>
        [Fact]
        public void LogOnRegistersTheAllowedExcelAddInAndFormulasAndLogOffStopsLoadingIt()
        {
            string clientPath = ClientServiceIO.GetClientInstallationFolder();
            string manifest = clientPath + @"\AddIns\Excel\CyriRen.Atlas6.AddIn.Excel.vsto";
            Directory.CreateDirectory(Path.Combine(clientPath, "AddIns", "Excel"));
            File.WriteAllText(manifest, "<manifest />");
            var clientConfig = new ClientConfig { AddInExcel = true, AddInWord = false };
            try
            {
                Register.AddInsAndAutomation(clientConfig);

                Assert.Contains("/A \"Atlas6.Formulas.Atlas6Functions\"", ExcelOptions());
                Assert.Contains("/R \"" + clientPath + "\\Atlas6.FormulasThreaded.xll\"", ExcelOptions());
                Assert.Equal(manifest + "|vstolocal", ExcelAddIn("Manifest"));
                Assert.Equal(3, ExcelAddIn("LoadBehavior"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\AddIns\CyriRen.Atlas6\"));

                Register.AddInsLoadBehaviour(false, clientConfig);
                Assert.Equal(2, ExcelAddIn("LoadBehavior"));
            }
            finally
            {
                Register.AddInsAndAutomation(false, clientConfig);
                File.Delete(manifest);
            }
            Assert.Empty(ExcelOptions().Where(o => o.Contains("Atlas6.Formulas")));
            Assert.Null(ExcelAddIn("Manifest"));
        }
    }
}
