/// <summary>
/// Summary description for CommandLineProcess.
/// The command line processes should extent this class
/// </summary>
namespace CyriRen.Atlas40.AtlasCommon
{
	using System;

    public class CommandLineProcess
    {
        public const char SettingSeperator = '=';

        // Commands
        protected const string CommandCacheClear = "cacheclear";
        protected const string CommandWriteSetupIni = "writesetupini";

        // Settings
        protected const string SettingSetupIni = "setupini";

        protected static bool IsTrue(string p)
        {
            // Case-insensitive, so "TRUE" is true and "yes" is false. A null argument throws.
            return p.ToLower().Equals("true");
        }
	}
}
