/*
 * UI services behind one interface. It covers dialogs, message boxes, file and folder pickers and
 * browsing, info messages, errors and toasts, the dispatcher, timers, taskbar status, and command
 * revalidation. It also shows, hides and shuts down the window. GetWindowsSettings and
 * SetWindowsSettings move layout between an ISchedulerWindow and the persisted WindowSettings.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public interface IViewService
    {
        string Title { get; }
        void ShowDialog(ShowDialogParameter parameter);
        string[] OpenFile(string title, string extension);
        void BrowseFile(string file);
        ITimer CreateInterval();
        Dispatcher GetDispatcher();
        void ShowInfoMessage(string message);
        void RevalidateCommandCanExecutes();
        DirectoryInfo OpenFolder();
        MessageBoxResult ShowMessageBox(string message, string title, MessageBoxButton buttons, MessageBoxImage image);
        DataModels.WindowSettings GetWindowsSettings(ISchedulerWindow schedulerView);
        void SetWindowsSettings(DataModels.WindowSettings settings, ISchedulerWindow view);
        void BrowseFolder(string directory);
        void ShowError(string message, System.Exception ex);

        void ShowErrorExtended(string message, string text);
        ITaskBarStatus TaskBarInfo { get; }

        void ActivateWindow();

        void HideWindow();

        void ShowToast(string message, bool isError, System.Action clickAction);

        void Shutdown();

        void Bundle();
    }
}
