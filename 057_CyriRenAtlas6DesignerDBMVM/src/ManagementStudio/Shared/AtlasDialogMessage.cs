using System;
using GalaSoft.MvvmLight.Messaging;


namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// メッセージボックス表示用のメッセージ
    /// </summary>
    public class AtlasDialogMessage : GenericMessage<string>
    {
        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="content"></param>
        /// <param name="callback"></param>
        public AtlasDialogMessage(string content, Action<MessageBoxResultEnum> callback)
            : base(content)
        {
            // Callback may be null; ProcessCallback then does nothing, so a fire-and-forget
            // message box needs no handler.
            Callback = callback;
        }

        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="content"></param>
        /// <param name="callback"></param>
        public AtlasDialogMessage(object sender, string content, Action<MessageBoxResultEnum> callback)
            : base(sender, content)
        {
            Callback = callback;
        }

        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="target"></param>
        /// <param name="content"></param>
        /// <param name="callback"></param>
        public AtlasDialogMessage(object sender, object target, string content, Action<MessageBoxResultEnum> callback)
            : base(sender, target, content)
        {
            Callback = callback;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public Action<MessageBoxResultEnum> Callback { get; private set; }

        /// <summary>
        /// Caption
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// MessageBox Button
        /// </summary>
        public MessageBoxButtonEnum Button { get; set; }

        /// <summary>
        /// Default Selected Button
        /// </summary>
        public MessageBoxResultEnum DefaultResult { get; set; }

        /// <summary>
        /// MessageBox Icon-Image
        /// </summary>
        public MessageBoxImageEnum Icon { get; set; }

        /// <summary>
        /// Post Message Or Notify
        /// </summary>
        public bool PostMsg { get; set; }


        /// <summary>
        /// Call callback and pass a message box result
        /// </summary>
        /// <param name="result"></param>
        public void ProcessCallback(MessageBoxResultEnum result)
        {
            // A null callback is skipped, so the dialog can be shown without anyone listening for
            // the result.
            if (Callback != null)
                Callback(result);
        }
    }
}
