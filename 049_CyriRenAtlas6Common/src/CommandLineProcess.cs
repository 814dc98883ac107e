/*
 * Base class for programs that take command-line arguments. The constructor logs each argument to
 * the event log and dispatches the known commands to abstract hooks and to the Shutdown flag. Each
 * argument is split on '=' and its name is lowercased. Unknown names are ignored. The hooks run
 * from the base constructor, so they run before the derived constructor body and must not depend
 * on fields set there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Linq;

namespace CyriRen.Atlas6.Common
{
    public abstract class CommandLineProcess
    {
        protected const string CommandShutdown = "shutdown";
        protected const string CommandCacheClear = "cacheclear";
        protected const string CommandWriteSetupIni = "writesetupini";

        protected const string SettingSetupIni = "setupini";

        public bool Shutdown { get; private set; }
        protected IEnumerable<Argument> Arguments { get; private set; }
        public StringBuilder ErrorMsg { get; private set; }

        protected abstract void SetupIniRead(string iniFilename);
        protected abstract void SetupIniWrite(string iniFilename = null);

        protected abstract void CacheClear();

        protected CommandLineProcess(IEnumerable<string> arguments)
        {
            // Installs a default SynchronizationContext on the constructing thread before any hook
            // runs.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            ErrorMsg = new StringBuilder();
            // Select is lazy, so each enumeration of Arguments creates new Argument objects.
            Arguments = arguments.Select(argument => new Argument(argument));

            foreach (var argument in Arguments)
            {
                AtlasEventLog.Write(String.Format("{0}.CommandLineProcess '{1}'", Assembly.GetEntryAssembly().FullName, argument.ToString()),
                    EventLogEntryType.Information,
                    AtlasEventLog.EventSource.Atlas6);

                // The part count picks the form: "shutdown" sets the flag, and "writesetupini"
                // writes with the default name. "writesetupini=x" and "setupini=x" pass x with its
                // case kept. Three or more parts, such as "a=b=c", are ignored.
                switch (argument.Parameter.Length)
                {
                    case 1:
                        switch (argument.Parameter[0])
                        {
                            case CommandShutdown:
                                Shutdown = true;
                                break;
                            case CommandCacheClear:
                                CacheClear();
                                break;
                            case CommandWriteSetupIni:
                                SetupIniWrite();
                                break;
                        }
                        break;
                    case 2:
                        switch (argument.Parameter[0])
                        {
                            case CommandWriteSetupIni:
                                SetupIniWrite(argument.Parameter[1]);
                                break;
                            case SettingSetupIni:
                                SetupIniRead(argument.Parameter[1]);
                                break;
                        }
                        break;
                }
            }
        }

        protected static bool IsTrue(string p)
        {
            // Case-insensitive, so "TRUE" also counts as true.
            return p.ToLower().Equals("true");
        }

        protected class Argument
        {
            private const char SettingSeperator = '=';

            public string[] Parameter { get; private set; }

            protected internal Argument(string argument)
            {
                Parameter = argument.Split(SettingSeperator);
                Parameter[0] = Parameter[0].ToLower();
            }

            public string ToString()
            {
                // Only the name and the first value are shown; any further parts are left out.
                return Parameter.Length.Equals(1)
                    ? Parameter[0]
                    : Parameter[0] + SettingSeperator + Parameter[1];
            }
        }
    }
}
