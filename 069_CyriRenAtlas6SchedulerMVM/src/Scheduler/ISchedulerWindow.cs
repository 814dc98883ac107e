/*
 * Window properties that IViewService reads and writes to save and restore the layout through
 * WindowSettings.
 */
using System.Windows;

// ReSharper disable NotNullMemberIsNotInitialized

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public interface ISchedulerWindow
    {
        double Width { get; set; }
        double Height { get; set; }
        double Left { get; set; }
        double Top { get; set; }
        string JobListWidth { get; set; }
        bool IsHidden { get; set; }
        WindowState WindowState { get; set; }
    }
}
