/*
 * Relays a string to every handler subscribed to PublishMessage through OnPublishMessage. With no
 * subscribers, the null check makes the call do nothing.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources
{
    public static class Message
    {
        #region Publish Message Event
        // delegate declaration
        public delegate void PublishMessageEvent(string message);

        // event declaration
        public static event PublishMessageEvent PublishMessage;

        // event OnPublishMessage implementation
        public static void OnPublishMessage(string message)
        {
            if (PublishMessage != null)
            {
                PublishMessage(message);
            }
        } 
        #endregion
    }
}
