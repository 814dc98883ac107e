using System.Windows;

namespace Atlas.Utility
{
    /// <summary>
    /// Services of the desktop the upgrade window uses.
    /// </summary>
    public class ApplicationCore
    {
        private static readonly ApplicationCore _instance = new ApplicationCore();

        public static ApplicationCore Instance { get { return _instance; } }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
