/*
 * Shows message boxes by sending messages through the default MvvmLight messenger rather than
 * opening a dialog directly, so a recipient registered for these message types does the display.
 */
using GalaSoft.MvvmLight.Messaging;
using System;


namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    public static class WpfMessageBoxHelper
    {
        /// <summary>
        /// Returns nothing: a null caption becomes an empty string, and the answer reaches the
        /// caller only if a recipient calls ProcessCallback on the message.
        /// </summary>
        public static void Show(string msg, string caption = null, MessageBoxButtonEnum buttons = MessageBoxButtonEnum.OK, MessageBoxImageEnum image = MessageBoxImageEnum.None, Action<MessageBoxResultEnum> callback = null, bool postMsg = false)
        {
            var resval = new AtlasDialogMessage(msg, callback)
            {
                Caption = (caption == null ? "" : caption),
                Button = buttons,
                Icon = image,
                PostMsg = postMsg
            };
            Messenger.Default.Send<AtlasDialogMessage>(resval);
        }

        public static MessageBoxResultEnum ShowResult(string msg, string caption = null, MessageBoxButtonEnum buttons = MessageBoxButtonEnum.OK, MessageBoxImageEnum image = MessageBoxImageEnum.None, Action<MessageBoxResultEnum> callback = null, bool postMsg = false)
        {
            var resval = new ShowDialogWindowMsg<AtlasDialogMessage>(
                new AtlasDialogMessage(msg, callback)
                {
                    Caption = (caption == null ? "" : caption),
                    Button = buttons,
                    Icon = image,
                    PostMsg = postMsg
                });
            // Preset to OK, so with no recipient registered the method returns OK; Send runs
            // recipients before it returns, so one can overwrite DialogResult before it is read.
            resval.DialogResult = MessageBoxResultEnum.OK;
            Messenger.Default.Send<ShowDialogWindowMsg<AtlasDialogMessage>>(resval);
            return resval.DialogResult;
        }
    }
}
