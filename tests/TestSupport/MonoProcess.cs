using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TestSupport
{
    public static class Ports
    {
        /// <summary>A loopback port nothing listens on at the moment.</summary>
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>An exe run with mono or mono-service in its own process, killed (by its pid) on Dispose.</summary>
    public sealed class MonoProcess : IDisposable
    {
        private readonly Process _process;
        private readonly string _arguments;

        public MonoProcess(string program, string arguments, string workingDirectory)
        {
            _arguments = arguments;
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = workingDirectory, RedirectStandardOutput = true };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(startInfo);
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
        }

        /// <summary>A Windows service exe under mono-service --no-daemon: the started process is the service itself.</summary>
        public static MonoProcess Service(string exe, string workingDirectory)
        {
            string lockFile = Path.Combine(Path.GetDirectoryName(exe), "service.lock");
            return new MonoProcess("mono-service", string.Format("--no-daemon -l:\"{0}\" \"{1}\"", lockFile, exe), workingDirectory);
        }

        /// <summary>Waits until the process listens on the port; if it doesn't, ends it and throws.</summary>
        public MonoProcess WaitForPort(int port)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until && !_process.HasExited)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return this; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }

            Dispose();
            throw new InvalidOperationException(_arguments + " did not start listening on port " + port);
        }

        public void Dispose()
        {
            try { if (!_process.HasExited) _process.Kill(); } catch (InvalidOperationException) { }
            _process.WaitForExit(10000);
        }
    }
}
