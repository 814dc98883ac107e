using System;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// What the view models ask of the main view: show a message, and ask for a restart.
    /// </summary>
    public interface IAtlasClientView
    {
        void NotifyMessage(string message);

        void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType);

        void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType, Exception exception);

        void PromptRestart();
    }
}
