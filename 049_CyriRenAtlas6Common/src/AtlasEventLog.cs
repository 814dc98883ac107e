using System;
using System.Diagnostics;
using System.Text;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// See http://stackoverflow.com/questions/1130838/eventlog-writeentry-and-source-name-limits-what-are-they
    /// </summary>
    public class AtlasEventLog
    {
        /// <summary>
        /// Member names become the event source names through ToString, so renaming a member
        /// changes where entries are logged.
        /// </summary>
        public enum EventSource
        {
            Atlas6 = 0, //Base name
            Utils = 1,  //app name
            ManagementService = 2, //app name
            DesktopClient = 3,   //app name
            MobileService = 4,   //app name
            Server = 5,   //app name; used by CyriRen.Atlas6.ServerServiceLibrary.AX (071)
            ServerService = 6,   //app name; used by CyriRen.Atlas6.ServerServiceLibrary.HubSpot (076)
            HubSpot = 7,   //app name; used by CyriRen.Atlas6.ServerWindowsService.HubSpot (085)
            Core = 8,   //app name; used by CyriRen.Atlas6.ServerServiceLibrary.DB (074)
            CRMService = 9,   //app name; used by CyriRen.Atlas6.ServerServiceLibrary.CRM (072)
            Management = 10,   //app name; used by CyriRen.Atlas6.ManagementServiceLibrary (063)
            AdminServer = 11,   //app name; used by CyriRen.Atlas6.ManagementServiceLibrary (063)
            ServerServiceRunning = 12,   //app name; used by CyriRen.Atlas6.ServerWindowsService.OData (006)
            ManagementStudio = 13,   //app name; used by CyriRen.Atlas6.ManagementStudio.MVM (066)
            UI = 14,   //used by CyriRen.Atlas6.ManagementStudio.MVM (066)
            Atlas = 15,   //used by CyriRen.Atlas6.ManagementStudio.MVM (066)
            General = 16,   //used by CyriRen.Atlas6.CommonClient (051)
            Presentation = 17,   //used by CyriRen.Atlas6.CommonClient (051)
            AddInForExcel = 18,   //used by Atlas6.Formulas (025)
            Designer = 19,   //app name; used by CyriRen.Atlas6.ManagementStudio (065)
            ClientService = 20,   //app name; used by CyriRen.Atlas6.Client.MVM (046), the Atlas 6 Client
            Client = 21,   //used by CyriRen.Atlas6.DesktopClient.MVM (060)
            AAMExcel = 22,   //used by CyriRen.Atlas6.AddIn.Excel (040)
            Ignorable = 23   //used by CyriRen.Atlas6.AddIn.PowerPoint (042)
        }

        public static string Name
        {
            get { return $"Atlas {AtlasVersion.MajorVersion} - CyriRen"; }
        }

        public static void Write(string message, EventLogEntryType type = EventLogEntryType.Information, EventSource source = EventSource.Atlas6)
        {
            // If the source is not registered yet, WriteEntry tries to create it, which needs
            // administrative rights.
            EventLog.WriteEntry(source.ToString(), message, type);
        }

        public static void Write(Exception ex, EventSource source = EventSource.Atlas6)
        {
            var content = FormatExceptionLog(ex, null);
            WriteEventLog(source.ToString(), content, EventLogEntryType.Error);
        }

        /// <summary>
        /// Always logs under the Atlas6 source.
        /// </summary>
        public static void Write(string message, Exception ex, EventLogEntryType eventLogEntryType = EventLogEntryType.Error)
        {
            var content = FormatExceptionLog(ex, message);

            var source = EventSource.Atlas6.ToString();
            WriteEventLog(source, content, eventLogEntryType);
        }

        private static void WriteEventLog(string source, string content, EventLogEntryType entryType)
        {
            EventLog.WriteEntry(source, content, entryType);
        }

        /// <summary>
        /// Writes the custom message, then the message and stack trace, a separator, and finally
        /// the full ToString, which includes any inner exceptions.
        /// </summary>
        private static string FormatExceptionLog(Exception ex, string customMessage)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(customMessage))
            {
                sb.AppendLine(customMessage);
            }
            sb.AppendLine(ex.Message);
            sb.AppendLine(ex.StackTrace);
            sb.AppendLine();
            sb.AppendLine("========================");
            sb.AppendLine();
            sb.AppendLine(ex.ToString());
            return sb.ToString();
        }
    }
}
