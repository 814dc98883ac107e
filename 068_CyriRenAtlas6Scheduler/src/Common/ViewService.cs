/*
 * Carries out the scheduler's UI requests from view models: message boxes, error reports, file and
 * folder pickers, opening files and folders in the shell, modal dialogs, toasts, showing,
 * restoring and minimizing the main window, and saving and restoring window settings. Most calls
 * run on Application.Current's dispatcher, with Invoke where the caller waits for the result and
 * BeginInvoke where the work is only queued. Create builds a ViewModelWindow from a
 * ShowDialogParameter, either docked beside a task pane or centered on screen. The last settings
 * applied are kept so they can still be returned when there is no dispatcher. Bundle copies a
 * fixed file list into a new output folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using CyriRen.Atlas6.CommonClient.Common;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Button = System.Windows.Controls.Button;
using Constants = CyriRen.Atlas6.Scheduler.MVM.Scheduler.Constants;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Timer = System.Threading.Timer;

namespace CyriRen.Atlas6.Scheduler.Common {
    public class ViewService : IViewService {
        /// <summary>
        /// Set by SetWindowsSettings and returned by GetWindowsSettings only when no dispatcher is
        /// available.
        /// </summary>
        private WindowSettings _lastSettings;

        public ViewService(SchedulerMainWindow mainWindow) {
            MainWindow = mainWindow;
            Title = Constants.APP_TITLE_VERSION_LONG;
            InitializeJumpList();
        }

        private SchedulerMainWindow MainWindow { get; set; }

        /// <summary>
        /// Attaches a jump list to the running application with a single Exit task that starts the
        /// entry executable with the "-shutdown" argument; the frequent and recent categories are
        /// hidden. Apply commits the list to the taskbar.
        /// </summary>
        private static void InitializeJumpList() {
            var jumpList = new JumpList();
            JumpList.SetJumpList(Application.Current, jumpList);
            var taskExit = new Func<string, JumpTask>(name => new JumpTask {
                Title = name,
                Description = name,
                IconResourcePath = "",
                ApplicationPath = Assembly.GetEntryAssembly().Location
            });

            var taskShutdownApplication = taskExit("Exit");
            taskShutdownApplication.Arguments = "-shutdown";
            jumpList.JumpItems.Add(taskShutdownApplication);

            jumpList.ShowFrequentCategory = false;
            jumpList.ShowRecentCategory = false;
            jumpList.Apply();
        }

        public string Title { get; }

        /// <summary>
        /// The application's main window owns the dialog so it stays above it; the call blocks
        /// until the dialog closes.
        /// </summary>
        public void ShowDialog(ShowDialogParameter parameter) {
            var view = (Window) Create(parameter);
            view.Owner = Application.Current.MainWindow;
            view.ShowDialog();
        }

        public string[] OpenFile(string title, string extension) {
            // The extension string is used as the dialog filter as is, so it must be in filter
            // form such as "Text|*.txt".
            var dialog = new Microsoft.Win32.OpenFileDialog {
                Title = title,
                Filter = extension,
                Multiselect = true
            };

            if (dialog.ShowDialog() == true)
                return dialog.FileNames;
            // Cancelling returns an empty array, never null.
            return new string[0];
        }

        public void BrowseFile(string file) {
            try {
                // A null or empty path does nothing; a missing file gives a warning; an existing
                // file opens with its shell association. Any exception is reported through
                // ShowError.
                if (!string.IsNullOrEmpty(file))
                    if (File.Exists(file))
                        Process.Start(file);
                    else
                        ShowMessageBox($"The file '{file}' no longer exists", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex) {
                ShowError("Unexpected error when browsing file", ex);
            }
        }

        public void BrowseFolder(string directory) {
            try {
                // The path is quoted so folders with spaces reach explorer as one argument.
                if (!string.IsNullOrEmpty(directory))
                    if (Directory.Exists(directory))
                        Process.Start("explorer", $"\"{directory}\"");
                    else
                        ShowMessageBox($"The folder '{directory}' no longer exists", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex) {
                ShowError("Unexpected error when browsing file", ex);
            }
        }

        public void ShowError(string message, Exception ex) {
            // The caller's message and the exception message are shown on separate lines. Invoke
            // at Send priority runs the box on the UI thread and waits, so a background thread can
            // call this.
            var msg = string.Join(Environment.NewLine, message, ex.Message);
            GetDispatcher().Invoke(() => ShowMessageBox(msg, Title, MessageBoxButton.OK, MessageBoxImage.Warning), DispatcherPriority.Send);
        }

        public void ShowErrorExtended(string message, string text) {
            ErrorWindow.Show(message, Constants.APP_TITLE, text);
        }

        public ITaskBarStatus TaskBarInfo => MainWindow.TaskBarInfo;

        /// <summary>
        /// ShowWindow and RestoreWindow only queue work with BeginInvoke, so these handlers catch
        /// only errors raised while queueing, not those raised when the queued work runs.
        /// </summary>
        public void ActivateWindow() {
            try {
                try {
                    ShowWindow();
                    RestoreWindow();
                }
                catch (Exception ex) {
                    ShowError("Failed to show window", ex);
                }
            }
            catch (Exception ex) {
                ShowError("Failed to invoke show window", ex);
            }
        }

        /// <summary>
        /// Only a minimized window is set back to Normal; a maximized one stays maximized.
        /// </summary>
        private void RestoreWindow() {
            GetDispatcher().BeginInvoke(DispatcherPriority.Send, new Action(() => {
                if (MainWindow.WindowState == WindowState.Minimized)
                    MainWindow.WindowState = WindowState.Normal;
            }));
        }

        public void ShowWindow() {
            // A hidden window is shown before it is activated; a visible one is only brought to
            // the front.
            GetDispatcher().BeginInvoke(DispatcherPriority.Send, new Action(() => {
                if (!MainWindow.IsVisible)
                    MainWindow.Show();
                MainWindow.Activate();
            }));
        }

        public void ShowToast(string message, bool isError, Action clickAction) {
            // Queued at default priority; the toast appears after the caller returns.
            GetDispatcher().BeginInvoke(new Action(() => { MainWindow.ShowToast(message, isError, clickAction); }));
        }

        public void Shutdown() {
            // Runs shutdown on the main window's dispatcher and waits for it.
            MainWindow.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
        }

        /// <summary>
        /// Links the parameter and window both ways, then applies size limits before sizes so the
        /// height clamp below uses them. With a task pane the dialog is sized from the pane;
        /// without one it is centered and sizes to any dimension not given.
        /// </summary>
        private static ViewModelWindow Create(ShowDialogParameter parameter) {
            var model = parameter.ViewModel;
            var dialog = new ViewModelWindow();
            dialog.Parameter = parameter;
            parameter.Window = dialog;

            if (parameter.MinWidth.HasValue)
                dialog.MinWidth = parameter.MinWidth.Value;
            if (parameter.MinHeight.HasValue)
                dialog.MinHeight = parameter.MinHeight.Value;
            if (parameter.MaxWidth.HasValue)
                dialog.MaxWidth = parameter.MaxWidth.Value;
            if (parameter.MaxHeight.HasValue)
                dialog.MaxHeight = parameter.MaxHeight.Value;

            if (parameter.TaskPane != null) {
                var taskPane = parameter.TaskPane;
                var parentDimensions = taskPane.GetDimensions();

                // Docked dialogs get MaxHeight equal to the pane height, but never below 100; an
                // infinite pane height gives 100. Example: pane height 60 gives 100, 800 gives
                // 800.
                if (parameter.IsDockBesidePane)
                    dialog.MaxHeight = double.IsInfinity(parentDimensions.Height)
                        ? 100
                        : Math.Max(100, parentDimensions.Height);
                var usedWidth = parameter.Width.HasValue;
                var usedHeight = parameter.Height.HasValue;

                if (usedWidth)
                    dialog.Width = parameter.Width.Value;
                // The requested height is clamped between MinHeight and MaxHeight. Example: min 0,
                // max 500, requested 700 gives 500.
                if (usedHeight)
                    dialog.Height = Math.Min(Math.Max(dialog.MinHeight, parameter.Height.Value), dialog.MaxHeight);
                // With no size given, the width follows the pane and the height follows the
                // content; with only a height, the width follows the pane and nothing sizes to
                // content.
                if (!usedWidth && !usedHeight) {
                    dialog.SizeToContent = SizeToContent.Height;
                    dialog.Width = parentDimensions.Width;
                }
                else if (usedWidth && !usedHeight) {
                    dialog.SizeToContent = SizeToContent.Height;
                }
                else if (!usedWidth && usedHeight) {
                    dialog.Width = parentDimensions.Width;
                }

                if (!parameter.IsDockBesidePane)
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Position is set on Loaded because ActualWidth is known only then. The dialog
                // aligns with the pane's top and sits 5 units past the pane's right edge when the
                // pane docks left, else 5 units left of the pane. Example: pane Left 1000, dialog
                // width 300 gives Left 1000 - 300 - 5 = 695.
                dialog.Loaded += (d, e) => {
                    if (parameter.IsDockBesidePane) {
                        double tLeft;
                        const double margin = 5;
                        var tTop = parentDimensions.Top;
                        var parentLeft = parentDimensions.Left;
                        var parentRight = parentDimensions.Right;
                        if (taskPane.Dock == PaneDock.Left)
                            tLeft = parentRight + margin;
                        else
                            tLeft = parentLeft - dialog.ActualWidth - margin;
                        dialog.Top = tTop;
                        dialog.Left = tLeft;
                    }
                };
            }
            else {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                var usedWidth = parameter.Width.HasValue;
                var usedHeight = parameter.Height.HasValue;

                if (usedWidth)
                    dialog.Width = parameter.Width.Value;
                if (usedHeight)
                    dialog.Height = parameter.Height.Value;
                // No size given means WidthAndHeight, which makes ViewModelWindow re-center the
                // window after layout.
                if (!usedWidth && !usedHeight)
                    dialog.SizeToContent = SizeToContent.WidthAndHeight;
                else if (usedWidth && !usedHeight)
                    dialog.SizeToContent = SizeToContent.Height;
                else if (!usedWidth && usedHeight)
                    dialog.SizeToContent = SizeToContent.Width;
                dialog.DataContext = model;
            }

            dialog.Title = parameter.Title;
            // The data context is set last; setting it runs ViewModelWindow's handler that wires a
            // dialog view model's CloseRequest.
            dialog.DataContext = model;
            return dialog;
        }

        /// <summary>
        /// Each call returns a new dispatcher-based timer.
        /// </summary>
        public MVM.Scheduler.ITimer CreateInterval() {
            return new ViewTimer();
        }

        public Dispatcher GetDispatcher() {
            // Null when there is no current Application.
            return Application.Current?.Dispatcher;
        }

        public void ShowInfoMessage(string message) {
            ShowMessageBox(message, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void RevalidateCommandCanExecutes() {
            // Without a dispatcher this does nothing; otherwise WPF is told to query every
            // command's CanExecute again.
            GetDispatcher()?.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }), null);
        }

        /// <summary>
        /// Folder picker that returns null when the user cancels.
        /// </summary>
        public DirectoryInfo OpenFolder() {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog {
                IsFolderPicker = true
            };
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                return new DirectoryInfo(dialog.FileName);
            return null;
        }

        public MessageBoxResult ShowMessageBox(string message, string title, MessageBoxButton buttons, MessageBoxImage image) {
            return MessageBox.Show(message, title, buttons, image);
        }

        /// <summary>
        /// Reads the window's size, position, job list width, state (as its enum name) and hidden
        /// flag on the UI thread and waits. With no dispatcher it returns the last applied
        /// settings, or empty settings if none were ever applied.
        /// </summary>
        public WindowSettings GetWindowsSettings(ISchedulerWindow schedulerView) {
            var settings = new WindowSettings();
            var dispatcher = GetDispatcher();
            if (dispatcher != null)
                dispatcher.Invoke(() => {
                    settings.Width = schedulerView.Width;
                    settings.Height = schedulerView.Height;
                    settings.X = schedulerView.Left;
                    settings.Y = schedulerView.Top;
                    settings.JobListWidth = schedulerView.JobListWidth;
                    settings.WindowState = schedulerView.WindowState.ToString();
                    settings.IsHidden = schedulerView.IsHidden;
                }, DispatcherPriority.Send);
            else if (_lastSettings != null)
                return _lastSettings;
            return settings;
        }

        public void SetWindowsSettings(WindowSettings settings, ISchedulerWindow view) {
            GetDispatcher().Invoke(() => {
                // Null settings or view change nothing, and _lastSettings is not updated.
                if (settings != null && view != null) {
                    _lastSettings = settings;
                    if (settings.Width.HasValue)
                        view.Width = settings.Width.Value;
                    if (settings.Height.HasValue)
                        view.Height = settings.Height.Value;
                    if (settings.X.HasValue)
                        view.Left = settings.X.Value;
                    if (settings.Y.HasValue)
                        view.Top = settings.Y.Value;
                    // A null or unknown state name gives Normal.
                    if (!Enum.TryParse(settings.WindowState, out WindowState windowState))
                        windowState = WindowState.Normal;
                    view.WindowState = windowState;
                    view.IsHidden = settings.IsHidden;
                    // An empty job list width keeps the current one.
                    if (!string.IsNullOrEmpty(settings.JobListWidth))
                        view.JobListWidth = settings.JobListWidth;
                }
            }, DispatcherPriority.Send);
        }

        public void HideWindow() {
            // Minimizes the main window rather than hiding it.
            GetDispatcher().BeginInvoke(DispatcherPriority.Send, new Action(() => MainWindow.WindowState = WindowState.Minimized));
        }

        /// <summary>
        /// Recreates a "Scheduler" folder under the current working directory and fills it from the
        /// executing assembly's directory. Entries that exist neither as file nor as folder are
        /// skipped without notice. Success and failure, with the full exception text, are reported
        /// in a message box.
        /// </summary>
        public void Bundle() {
            try {
                var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var copyContent = new[] {
                    "libs/Aspose.Cells.dll",
                    "libs/Atlas6.Formulas.dll",
                    "libs/Common.Logging.Core.dll",
                    "libs/Common.Logging.dll",
                    "libs/DocumentFormat.OpenXml.dll",
                    "libs/GalaSoft.MvvmLight.Extras.WPF45.dll",
                    "libs/GalaSoft.MvvmLight.WPF45.dll",
                    "libs/CyriRen.Atlas6.AddIn.Excel.dll",
                    "libs/CyriRen.Atlas6.Client.Shared.dll",
                    "libs/CyriRen.Atlas6.Common.dll",
                    "libs/CyriRen.Atlas6.Common.PCL.dll",
                    "libs/CyriRen.Atlas6.CommonClient.dll",
                    "libs/CyriRen.Atlas6.Contracts.dll",
                    "libs/CyriRen.Atlas6.Controls.MVM.dll",
                    "libs/CyriRen.Atlas6.Controls.dll",
                    "libs/CyriRen.Atlas6.LicensingContracts.dll",
                    "libs/CyriRen.Atlas6.Scheduler.dll",
                    "libs/CyriRen.Atlas6.Scheduler.MVM.dll",
                    "libs/CyriRen.Atlas6.WebExtensions.dll",
                    "libs/Newtonsoft.Json.dll",
                    "libs/Humanizer.dll",
                    
                    "libs/Telerik.Windows.Controls.dll",
                    "libs/Microsoft.Practices.ServiceLocation.dll",
                    "libs/Microsoft.Practices.Unity.dll",
                    "libs/Microsoft.WindowsAPICodePack.dll",
                    "libs/Microsoft.WindowsAPICodePack.Shell.dll",
                    "libs/Quartz.dll",
                    "libs/WpfAutoGrid.dll",
                    
                    "CyriRen.Atlas6.Scheduler.Shell.exe",
                    "CyriRen.Atlas6.Scheduler.Shell.exe.config",
                    
                    "Samples",
                };

                // Clear output directory
                var outputDirectory = new DirectoryInfo("Scheduler");
                try {
                    // Refresh reads the folder's current state; an existing folder is deleted with
                    // all its contents first.
                    outputDirectory.Refresh();
                    if (outputDirectory.Exists)
                        outputDirectory.Delete(true);
                }
                catch (Exception ex) {
                    throw new Exception("Failed to clear output directory", ex);
                }

                outputDirectory.Create();

                foreach (var content in copyContent) {
                    // The source is looked up by file name alone, but the target keeps the listed
                    // relative path. Example: "libs/Quartz.dll" is read from the assembly
                    // directory's Quartz.dll and written to Scheduler/libs/Quartz.dll.
                    var file = Path.GetFileName(content);
                    var path = Path.Combine(directory, file);
                    var pathDirectory = new DirectoryInfo(path);
                    var pathFile = new FileInfo(path);
                    if (pathFile.Exists) {
                        var newPath = new FileInfo(Path.Combine(outputDirectory.FullName, content));
                        // Creates subfolders such as libs before copying; existing target files
                        // are overwritten.
                        if (newPath.Directory?.Exists == false)
                            newPath.Directory?.Create();
                        try {
                            pathFile.CopyTo(newPath.FullName, true);
                        }
                        catch (Exception ex) {
                            throw new Exception($"Copy file '{content}' failed: {ex.Message}", ex);
                        }
                    }
                    else if (pathDirectory.Exists) {
                        // A listed folder, such as Samples, is copied with its whole tree into a
                        // subfolder of the same name.
                        CopyDirectory(pathDirectory, outputDirectory.CreateSubdirectory(pathDirectory.Name));
                    }
                }

                MessageBox.Show("Bundle completed");
            }
            catch (Exception ex) {
                MessageBox.Show("Bundle failed: " + ex);
            }
        }


        /// <summary>
        /// Copies every file under source, at any depth, to the same relative path under target,
        /// overwriting existing files. Folders that hold no files are not recreated.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo source, DirectoryInfo target) {
            if (!target.Exists) target.Create();

            foreach (var file in source.GetFiles("*", SearchOption.AllDirectories)) {
                if (file.DirectoryName != null) {
                    // Takes the path relative to source, so nested folders are kept under target.
                    var path = file.FullName.Substring(source.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
                    // Example: source C:\app\Samples and file C:\app\Samples\a\b.txt give
                    // "a\b.txt", so the copy goes to target\a\b.txt.
                    var newFile = new FileInfo(Path.Combine(target.FullName, path));
                    if (newFile.Directory?.Exists == false)
                        newFile.Directory?.Create();
                    file.CopyTo(newFile.FullName, true);
                }
            }
        }
    }
}
