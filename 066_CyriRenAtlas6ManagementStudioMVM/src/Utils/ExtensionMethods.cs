/*
 * Adds a User extension that splits a name of the form name@domain into UserName and DomainName.
 */
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
	public static class ExtensionMethods
	{
		public static void SetUserNameAndDomain(this User user, string userNameWithDomain)
		{
			// "u1@dom" gives UserName "u1" and DomainName "dom". With no '@', DomainName keeps its
			// old value.
			string[] sarr = userNameWithDomain.Split('@');
			user.UserName = sarr[0];
			if (sarr.Length > 1)
			{
				user.DomainName = sarr[1];
			}
		}
	}
}
