using System;
using System.IO;

namespace CyriRen.Atlas6.Common.Tests
{
    /// <summary>
    /// Points the per-user folders (AtlasFile's AppData and Local, Mono's DPAPI key store) at a
    /// fresh temporary folder before AtlasFile first reads them.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root;

        static TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "atlas6-common-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        public static void Init()
        {
        }
    }
}
