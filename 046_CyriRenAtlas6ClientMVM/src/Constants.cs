/*
 * Holds shared text and the Messenger tokens that view models use to address one another, plus the
 * Message payload for user notifications. A sender and its receiver must use the same
 * MessageToken, or a registered handler never sees the message.
 */
using System;

namespace CyriRen.Atlas6.Client.MVM
{
    /// <summary>
    /// Defines all MVVM constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// These are static fields, not constants, and run in textual order, so the title is set
        /// before the description below is built from it.
        /// </summary>
        public static string SCHEDULER_APP_TITLE = "Automation";
        /// <summary>
        /// Built once when the class is first used; assigning a new title later does not change
        /// this text.
        /// </summary>
        public static string SCHEDULER_DESCRIPTION = $"{SCHEDULER_APP_TITLE} is your on-demand Atlas 6.1 assistant. Use {SCHEDULER_APP_TITLE} to process files on-demand or add them to a scheduled queue to process in the background";

        public class Messages
        {
            public const string STR_CACHE_CLEARED = "Cache cleared";
            /// <summary>
            /// Contains a {0} placeholder that must be filled with string.Format before display.
            /// </summary>
            public const string STR_LOGIN_SUCCESS = "Successfully logged in. Connected to {0} services.";
            public const string STR_LOGOUT = "Successfully logged out.";
            public const string STR_LICENSE_ACTIVATION_ERROR_MESSAGE = "An error has occured while trying to activate your license.";
            public const string STR_ACTIVATION_REQUIRED = "Your copy of Atlas requires activation.";
            public const string STR_ACTIVATION_SUCCESS = "Activation completed successfully.";
            public const string STR_NO_SERVICE_ACCESS = "You do not have permission to access any data connections and have been logged off.";
        }


        /// <summary>
        /// Token Ids for all view model messages
        /// </summary>
        public enum MessageToken
        {
            /// <summary>
            /// Values are explicit, so reordering the members keeps each token's number.
            /// </summary>
            ClientEventMessages = 0,
            ShowMessages = 1,
            LogonStateChanged = 2,
            LogInSuccessful = 3,
            CreateOpenFolderDialog = 4,
            ChangeActiveView = 5,
            ClientShutdown = 6
        }
    }

    /// <summary>
    /// Carries a notification's text, its two display kinds and an optional exception in one
    /// object.
    /// </summary>
    public class Message
    {
        public string Msg { get; set; }

        public CommonClient.Common.Controls.Window.NotificationType NotificationType { get; set; }

        public CommonClient.Common.Controls.Window.NotificationMessageType MessageType { get; set; }

        public Exception Exception { get; set; }
    }
}
