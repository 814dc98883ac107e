/*
 * Positions of user and service details, numbered from FirstName at zero.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ParamDictIndex
    {
        FirstName, Lastname, Email, MachineUserName, MachineUserDomain, ServiceConfig, ServiceDataPlatform
    }
}
