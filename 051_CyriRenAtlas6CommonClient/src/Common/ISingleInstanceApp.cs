/*
 * Contract that passes external command-line arguments to the app and returns a boolean result.
 */
using System.Collections.Generic;
using System.Security.Permissions;

namespace CyriRen.Atlas6.CommonClient.Common
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
