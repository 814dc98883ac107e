using System;
using CyriRen.Atlas6.Client.MVM.ViewModel;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.LicensingUtilities;
using Xunit;

namespace ClientApp.Tests
{
    public class ActivationTests
    {
        /// <summary>
        /// The activate command runs only with a name and a well-formed e-mail address, and sends
        /// them as the licence to activate. (The activation itself stops under Mono before the
        /// management service: 047's ClientService.Activate reads MachineInfo.GetDomainName.)
        /// </summary>
        [Fact]
        public void ActivationNeedsANameAndAWellFormedEmailAndSendsThem()
        {
            var activation = new ActivationViewModel(new ApplicationConfig(), new ClientConfig(), Guid.NewGuid())
            {
                FirstName = "Hanna",
                LastName = "Berg",
                Email = "hanna.berg@contoso"
            };
            Assert.True(activation.EnableActivationButton);
            Assert.False(activation.CanExecuteActivateCommand());

            activation.Email = "hanna.berg@contoso.example";
            Assert.True(activation.CanExecuteActivateCommand());
            License license = activation.GenerateLicense();
            Assert.Equal(new[] { "Hanna", "Berg", "hanna.berg@contoso.example" }, new[] { license.FirstName, license.LastName, license.Email });

            activation.LastName = "";
            Assert.False(activation.CanExecuteActivateCommand());
        }
    }
}
