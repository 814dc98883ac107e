namespace CyriRen.Atlas40.AtlasServerServiceApp.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Start/stop button of a service tab: shows stop while the service runs, play while it is
    /// stopped and nothing while a change is pending.
    /// </summary>
    public class PlayButton : Button
    {
        public void Running() { Content = "\u25A0"; }

        public void Stopped() { Content = "\u25B6"; }

        public void Pending() { Content = string.Empty; }
    }
}
