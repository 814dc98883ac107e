// Stand-in for the Office shared interop assembly (office.dll): the host's language settings. The
// in-memory host reports the culture the process runs in.
using System.Globalization;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }

    public class LanguageSettingsClass : LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID Id)
        {
            return (Id == MsoAppLanguageID.msoLanguageIDUI ? CultureInfo.CurrentUICulture : CultureInfo.CurrentCulture).LCID;
        }
    }
}
