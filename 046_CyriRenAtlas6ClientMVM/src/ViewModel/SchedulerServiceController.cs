/*
 * Controls an external scheduler executable: finds it beside the entry assembly or in a relative
 * debug path, starts or stops it, and reports whether it is running. Running state comes from
 * trying to create a named mutex; if it already exists, the process is taken as running. When the
 * executable is found outside design mode, a dispatcher timer refreshes IsRunning and the button
 * label once a second. The two start options read and write ClientConfig directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.CommonClient.Common;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public class SchedulerServiceController : ViewModelBase
    {
        private bool _isRunning;
        private string _runButtonLabel;

        const string EXE_NAME = "CyriRen.Atlas6.Scheduler.Shell";

        public SchedulerServiceController(ClientConfig clientConfig)
        {
            ClientConfig = clientConfig;

            // In the designer no file lookup or timer runs, so IsExeExist stays false.
            if (!IsInDesignMode)
            {
                var fGetExeFileInfo = GetExeFileInfo();
                IsExeExist = fGetExeFileInfo != null;

                if (IsExeExist)
                {
                    // Created only when the executable exists; otherwise StatePollTimer stays
                    // null, which is why Cleanup uses a null check.
                    StatePollTimer = new DispatcherTimer();
                    StatePollTimer.Tick += delegate
                    {
                        UpdateState();
                    };
                    StatePollTimer.Interval = TimeSpan.FromSeconds(1);
                    StatePollTimer.Start();
                }
            }
        }

        public bool IsStartOnLogin
        {
            // With no configuration the option reads as false.
            get { return ClientConfig?.StartSchedulerOnLogin == true; }
            set
            {
                if (ClientConfig != null)
                {
                    ClientConfig.StartSchedulerOnLogin = value;
                }
                // Raised even when there is no configuration to store the value in.
                RaisePropertyChanged(() => IsStartOnLogin);
            }
        }

        public bool IsStartMinimized
        {
            get { return ClientConfig?.IsStartSchedulerMinimized == true; }
            set
            {
                if (ClientConfig != null)
                {
                    ClientConfig.IsStartSchedulerMinimized = value;
                }
                RaisePropertyChanged(() => IsStartMinimized);
            }
        }

        public ClientConfig ClientConfig { get; set; }

        public bool IsExeExist { get; set; }

        public DispatcherTimer StatePollTimer { get; }

        /// <summary>
        /// Stops polling so the timer no longer calls UpdateState after cleanup.
        /// </summary>
        public override void Cleanup()
        {
            StatePollTimer?.Stop();
            base.Cleanup();
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set { Set(() => IsRunning, ref _isRunning, value); }
        }

        public string RunButtonLabel
        {
            get { return _runButtonLabel; }
            set { Set(() => RunButtonLabel, ref _runButtonLabel, value); }
        }

        /// <summary>
        /// Refreshes the cached IsRunning from the mutex test and sets the label to match.
        /// </summary>
        public void UpdateState()
        {
            IsRunning = GetIsRunning();

            if (IsRunning)
            {
                RunButtonLabel = "Stop Automation";
            }
            else
            {
                RunButtonLabel = "Start Automation";
            }
        }

        public void OnLoggedIn()
        {
            // Checks the mutex directly rather than the cached IsRunning, which may be up to a
            // second old.
            if (IsStartOnLogin && !GetIsRunning())
            {
                RunCommand.Execute(null);
            }
        }

        public RelayCommand RunCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var exe = GetExeFileInfo();

                        if (exe != null)
                        {
                            var startInfo = new ProcessStartInfo
                            {
                                FileName = exe.FullName
                            };

                            // Example: minimized start and not running passes -hide; when running,
                            // the later assignment replaces it with -shutdown, so the same command
                            // stops the scheduler.
                            if (IsStartMinimized)
                            {
                                startInfo.Arguments = "-hide";
                            }

                            if (IsRunning)
                            {
                                startInfo.Arguments = "-shutdown";
                            }

                            Process.Start(startInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures to find or start the process are only written to the console;
                        // the command does not report them to the user.
                        Console.WriteLine(e);
                    }
                });
            }
        }

        private static string CurrentPath()
        {
            // When there is no entry assembly, the folder of the executing assembly is used
            // instead.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }
        private FileInfo GetExeFileInfo()
        {
            var fPath = Path.Combine(CurrentPath(), $"CyriRen.Atlas6.Scheduler.Shell.exe");
            var exe = new FileInfo(fPath);

            if (!exe.Exists)
            {
                // This fallback path is relative, so it resolves against the current working
                // directory.
                exe = new FileInfo($"../../../CyriRen.Atlas6.Scheduler.Shell/bin/debug/{EXE_NAME}.exe");

                if (!exe.Exists)
                {
                    exe = null;
                }
            }

            return exe;
        }

        private bool GetIsRunning()
        {
            var isRunning = false;

            try
            {
                bool created;
                // If a mutex with this name already exists, created comes back false and the
                // scheduler counts as running; disposing releases this process's handle.
                using (SingleInstanceHelper.CreateAppMutex("BC7B891F-1BCF-4315-B050-95B7DC3C82A6", out created))
                {
                    isRunning = !created;
                }
            }
            catch (Exception)
            {
                // Any failure creating the mutex is reported as not running.
                isRunning = false;
            }

            return isRunning;
        }

        public static SchedulerServiceController Sample
        {
            // Each read builds a new controller; outside design mode it may start its own polling
            // timer.
            get { return new SchedulerServiceController(new ClientConfig()); }
        }
    }
}
