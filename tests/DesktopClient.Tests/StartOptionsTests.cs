using System;
using System.IO;
using CyriRen.Atlas6.DesktopClient;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// The desktop client's start options (059's ApplicationOptions, which App.OnAppStartup builds
    /// from the command line before it opens the named project and page).
    /// </summary>
    public class StartOptionsTests
    {
        [Fact]
        public void AnExistingProjectFileAndPageTwoOpenThatFileAtTheSecondPage()
        {
            var file = Path.GetTempFileName();
            try
            {
                var options = new ApplicationOptions(new[] { file, "/p", "2" });

                Assert.Equal(file, options.OpenProject);
                Assert.Equal(1u, options.ShowPage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(new object[] { new[] { "/p" } })]
        [InlineData(new object[] { new[] { "/p", "x" } })]
        public void APageSwitchWithoutItsNumberIsRejected(string[] args)
        {
            var error = Assert.Throws<ArgumentException>(() => new ApplicationOptions(args));

            Assert.Equal("Page index expected for '/p'", error.Message);
        }
    }
}
