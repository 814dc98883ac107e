/*
 * Fetches display texts for label keys from the client service, either one key or a batch,
 * optionally in a given language. When the service call throws, the failure is written to the
 * event log and the key itself stands in as the text, so callers still get something to show. The
 * static Labels dictionary is exposed here but neither GetLabel nor GetLabels fills it.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Client.Shared.Proxy;

namespace CyriRen.Atlas6.Client.Shared
{
    public static class LabelResource
    {
        static ClientServiceResilientProxy _client;
        private static string _language = "";
        private static Dictionary<string, Dictionary<string, string>> _labels = new Dictionary<string, Dictionary<string, string>>();

        public static void Logon()
        {
        }

        /// <summary>
        /// Passes the class-wide language field as the language argument.
        /// </summary>
        public static string GetLabel(string key)
        {
            return GetLabel(key, _language);
        }

        public static string GetLabel(string key, string language)
        {
            try
            {
                return ClientService.Client(true).GetLabelByLanguage(key, language);
            }
            catch (System.Exception ex)
            {

                AtlasEventLog.Write("Get Label failed", ex, System.Diagnostics.EventLogEntryType.Error);
                return key;
            }
        }

        public static Dictionary<string, string> GetLabels(string connectionName, List<string> labels, string language)
        {
            Dictionary<string, string> _labels;
            try
            {
                // This assigns the local _labels, which hides the static field of the same name,
                // so the static dictionary is not updated here.
                _labels = ClientService.Client(true).GetLabelsByLanguage(connectionName, labels, language);
            }
            catch (System.Exception ex)
            {
                AtlasEventLog.Write("Get Labels failed", ex, System.Diagnostics.EventLogEntryType.Error);
                _labels = new Dictionary<string, string>();
                // Each requested key maps to itself, so lookups by any requested key still find a
                // value when the service is down.
                foreach (string label in labels)
                {
                    _labels.Add(label, label);
                }
            }
            return _labels;
        }
        public static Dictionary<string, string> GetLabels(string connectionName, List<string> labels) {

            return GetLabels(connectionName, labels, null);
        }


        public static Dictionary<string, Dictionary<string, string>> Labels
        {
            get { return LabelResource._labels; }
        }

    }
}
