using CyriRen.Atlas6.Controls.MVM.Projects;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// A presentation's view model as the designer's sample factory builds it.
    /// </summary>
    public class ProjectTests
    {
        [Fact]
        public void ASampleProjectIsBuiltWithTheGivenTitle()
        {
            var project = ProjectViewModel.CreateSample("Quarter");

            Assert.Equal("Quarter", project.Title);
        }
    }
}
