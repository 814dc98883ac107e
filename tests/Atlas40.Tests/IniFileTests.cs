using System;
using System.IO;
using CyriRen.Atlas40.AtlasCommon;
using Xunit;

namespace Atlas40.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "atlas40-ini-" + Guid.NewGuid().ToString("N"));

        private class TestIni : IniFile
        {
            public TestIni(string fileName) : base(fileName) { }
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// IniFile goes through kernel32's profile API. Where that exists (Windows) the value is
        /// written and read back; under Mono there is no kernel32, and the call fails with
        /// DllNotFoundException/EntryPointNotFoundException.
        /// </summary>
        [Fact]
        public void WritesAndReadsBackASetupValue()
        {
            TestIni ini = new TestIni(Path.Combine(_dir, "CyriRen.Atlas40.Setup.ini"));
            Assert.True(Directory.Exists(_dir));

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ini.IniWriteValue(AtlasSetupIni.SectionServer, AtlasSetupIni.KeyServicePort, "8001");
                Assert.Equal("8001", ini.IniReadValue(AtlasSetupIni.SectionServer, AtlasSetupIni.KeyServicePort));
                Assert.True(ini.IniReadBoolValue(AtlasSetupIni.SectionSetup, AtlasSetupIni.KeyRegisterAddIns, true));
            }
            else
            {
                Exception ex = Record.Exception(() => ini.IniWriteValue(AtlasSetupIni.SectionServer, AtlasSetupIni.KeyServicePort, "8001"));
                Assert.True(ex is DllNotFoundException || ex is EntryPointNotFoundException, "unexpected: " + ex);
            }
        }
    }
}
