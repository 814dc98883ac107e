/*
 * Whether server configuration runs as a new-server wizard or reconfigures an existing server.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ServerConfigurationMode
    {
        NewServerWizard, ConfigureServer
    }
}
