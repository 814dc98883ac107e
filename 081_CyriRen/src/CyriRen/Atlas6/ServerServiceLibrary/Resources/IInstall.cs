/*
 * Declares the operations that install, register, uninstall and remove a service described by an
 * IServiceConfig. Both removal methods return an int and take an optional removeClean flag.
 */
using System.Collections.Generic;

using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  public interface IInstall
  {
    int UninstallService(IServiceConfig serviceConfig, bool removeClean = false);
    void InstallService(IServiceConfig serviceConfig, bool serviceStart = true);
    void ServiceRegister(IServiceConfig serviceConfig);
    int ServiceRemove(IServiceConfig serverConfig, IList<InstallFile> serviceFiles, bool removeClean = false);
  }
}
