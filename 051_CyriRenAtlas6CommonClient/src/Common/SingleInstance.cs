/*
 * InitializeAsFirstInstance must run first, since it fills the static pipe name and mutex that the
 * other methods share. The first instance starts a background listener thread, which does not keep
 * the process alive on exit. A later instance connects, writes and returns false. Cleanup releases
 * and closes the mutex and clears the field, so a second call does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace CyriRen.Atlas6.CommonClient.Common
{
    /// <summary>
    /// Keeps an application to one running instance per user. The first launch holds the
    /// application mutex (see <see cref="SingleInstanceHelper"/>) and listens on a named pipe of
    /// the same name; a later launch sends its command line there, one argument a line, and the
    /// first instance hands it to <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/>.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private const int ConnectTimeoutMs = 5000;
        private static Mutex _mutex;
        private static string _pipeName;

        public static bool InitializeAsFirstInstance(string uniqueName, IList<string> commandLineArgs)
        {
            _pipeName = SingleInstanceHelper.GetApplicationIdentifier(uniqueName);
            _mutex = SingleInstanceHelper.CreateAppMutex(uniqueName, out var firstInstance);
            if (firstInstance)
            {
                new Thread(Listen) { IsBackground = true }.Start();
            }
            else
            {
                SignalFirstInstance(commandLineArgs);
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> commandLineArgs)
        {
            using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
            {
                // Waits up to ConnectTimeoutMs (5 s) for the listener; if none is ready in time,
                // Connect throws TimeoutException.
                pipe.Connect(ConnectTimeoutMs);
                // Disposing the writer flushes and closes the pipe, and that end of stream is what
                // stops the listener's ReadLine loop.
                using (var writer = new StreamWriter(pipe))
                {
                    foreach (var arg in commandLineArgs)
                    {
                        writer.WriteLine(arg);
                    }
                }
            }
        }

        private static void Listen()
        {
            while (true)
            {
                // Each connection gets a fresh server stream, since the stream is disposed once
                // its client disconnects.
                using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    var args = new List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }

                    // The listener is not on the UI thread, so the arguments go through the
                    // Dispatcher. If Application.Current is not a TApplication, they are dropped.
                    var app = Application.Current as TApplication;
                    app?.Dispatcher.BeginInvoke(new Action(() => app.SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
