using System;
using System.Collections.Generic;
using System.Threading;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ManagementStudio.MVM;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Unity;

namespace ManagementStudio.Tests
{
    /// <summary>
    /// The management client the studio resolves from its Unity container, with the studio's licence
    /// check answered as for an activated management service; every other call goes to the running
    /// management service.
    /// </summary>
    public sealed class ActivatedManagement : ManagementResilientProxy
    {
        public ActivatedManagement(IManagementEvents proxyReference, string licensingServerName, string licensingServerPort, string domain, string userName, string password)
            : base(proxyReference, licensingServerName, licensingServerPort, domain, userName, password)
        {
        }

        public override bool LicenseExist(string userName, string userDomainName) => true;

        public override License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword) => new License();
    }

    /// <summary>Starts the studio's view models as its main window does, and records the messages they send.</summary>
    public static class Studio
    {
        public static readonly List<string> Messages = new List<string>();

        static Studio()
        {
            // The studio schedules its UI continuations on the synchronization context of the thread that
            // creates MainViewModel.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            ViewModelLocator.CreateMain();
            foreach (var token in new[] { Constants.MessageToken.Info, Constants.MessageToken.Alert })
            {
                Messenger.Default.Register<string>(Messages, token, m => { lock (Messages) Messages.Add(m); });
            }
            Messenger.Default.Register<NotificationMessage<Exception>>(Messages, Constants.MessageToken.Error, m => { lock (Messages) Messages.Add(m.Notification + ": " + m.Content.Message + (m.Content.InnerException == null ? "" : " (" + m.Content.InnerException + ")")); });
            Messenger.Default.Register<NotificationMessage<string>>(Messages, Constants.MessageToken.Error, m => { lock (Messages) Messages.Add(m.Notification + ": " + m.Content); });
        }

        public static MainViewModel Main => ViewModelLocator.MainStatic;

        public static void UseActivatedManagement(bool activated)
        {
            if (activated) Main.Container.RegisterType<IManagementService, ActivatedManagement>();
            else Main.Container.RegisterType<IManagementService, ManagementResilientProxy>();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        public static string[] Recorded()
        {
            lock (Messages) return Messages.ToArray();
        }
    }
}
