/*
 * Message types for the MvvmLight messenger that carry a content value and a notification string.
 * AtlasNotificationMessage adds writable Tag and Retval properties, so a recipient can hand a
 * value back to the sender on the same instance. The callback subclass rejects a null delegate in
 * each constructor and calls the delegate late-bound through Execute. The Action subclass fixes
 * the delegate to a one-argument Action and adds a typed Execute that forwards to the untyped one.
 */
using System;
using GalaSoft.MvvmLight.Messaging;


namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// 通知メッセージ
    /// </summary>
    public class AtlasNotificationMessage<TContent> : NotificationMessage<TContent>
    {
        /// <summary>
        /// Passes null as the notification, so recipients that filter on the notification string
        /// see none.
        /// </summary>
        public AtlasNotificationMessage(TContent content)
            : base(content, null)
        {
        }

        public AtlasNotificationMessage(TContent content, string notification)
            : base(content, notification)
        {
        }

        public AtlasNotificationMessage(object sender, TContent content, string notification)
           : base(sender, content, notification)
        {
        }

        public AtlasNotificationMessage(object sender, object target, TContent content, string notification)
            : base(sender, target, content, notification)
        {
        }

        /// <summary>
        /// Tag値
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 戻り値
        /// </summary>
        public object Retval { get; set; }
    }

    /// <summary>
    /// Callback付き通知メッセージ
    /// </summary>
    public class AtlasNotificationMessageWithCallback<TContent> : AtlasNotificationMessage<TContent>
    {
        /// <summary>
        /// Held as a plain Delegate so any signature fits; whether it matches the arguments is
        /// checked only when it is called.
        /// </summary>
        private readonly Delegate _callback;

        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="content"></param>
        /// <param name="notification"></param>
        /// <param name="callback"></param>
        public AtlasNotificationMessageWithCallback(TContent content, string notification, Delegate callback)
            : base(content, notification)
        {
            // Validation runs before the field is set, so a null callback fails with
            // ArgumentNullException and no instance exists without a delegate.
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="content"></param>
        /// <param name="notification"></param>
        /// <param name="callback"></param>
        public AtlasNotificationMessageWithCallback(object sender, TContent content, string notification, Delegate callback)
             : base(sender, content, notification)
        {
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Construnctor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="target"></param>
        /// <param name="content"></param>
        /// <param name="notification"></param>
        /// <param name="callback"></param>
        public AtlasNotificationMessageWithCallback(object sender, object target, TContent content, string notification, Delegate callback)
            : base(sender, target, content, notification)
        {
            CheckCallback(callback);
            _callback = callback;
        }

        /// <summary>
        /// Calls the stored delegate through reflection with the given arguments and returns its
        /// result, or null for a void delegate. A wrong argument count or type raises an exception
        /// at call time, and an exception thrown inside the callback comes back wrapped in
        /// TargetInvocationException.
        /// </summary>
        public virtual object Execute(params object[] arguments)
        {
            return _callback.DynamicInvoke(arguments);
        }

        /// <summary>
        /// type チェック
        /// </summary>
        /// <param name="callback"></param>
        private static void CheckCallback(Delegate callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback", "Callback may not be null");
        }
    }


    /// <summary>
    /// Actionタイプのcallback付き通知メッセージ
    /// </summary>
    public class AtlasNotificationMessageAction<TContent, TCallbackParameter> : AtlasNotificationMessageWithCallback<TContent>
    {
        /// <summary>
        /// Each constructor takes an Action&lt;TCallbackParameter&gt;, so the stored delegate
        /// always expects exactly one argument of that type.
        /// </summary>
        public AtlasNotificationMessageAction(TContent content, string notification, Action<TCallbackParameter> callback)
            : base(content, notification, callback)
        {
        }

        public AtlasNotificationMessageAction(object sender, TContent content, string notification, Action<TCallbackParameter> callback)
            : base(sender, content, notification, callback)
        {
        }

        public AtlasNotificationMessageAction(object sender, object target, TContent content, string notification, Action<TCallbackParameter> callback)
            : base(sender, target, content, notification, callback)
        {
        }

        /// <summary>
        /// Wraps the single parameter into the argument array and drops the null that the void
        /// Action returns; for example Execute(5) on an Action&lt;int&gt; calls the action with 5.
        /// </summary>
        public void Execute(TCallbackParameter parameter)
        {
            base.Execute(parameter);
        }
    }
}
