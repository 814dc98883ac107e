/*
 * Resolves display text for label keys through the shared client service, both one key at a time
 * and as a batch. When a service call throws, the error goes to the event log and the key itself
 * is returned, so callers always get readable text.
 */
using System;
using System.Collections.Generic;

using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    public static class LabelResource
    {
        public static void Logon()
        {
        }

        /// <summary>
        /// Language used by the single-key GetLabel overload.
        /// </summary>
        private static string _language = "";

        private static ClientServiceResilientProxy _client;

        private static Dictionary<string, Dictionary<string, string>> _labels = new Dictionary<string, Dictionary<string, string>>();

        public static string GetLabel(string key)
        {
            return GetLabel(key, _language);
        }

        public static string GetLabel(string key, string language)
        {
            try
            {
                return ClientService.Client().GetLabelByLanguage(key, language);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Get Label failed", ex);
                // Falling back to the key keeps screens readable; for example, "btnSave" shows as
                // "btnSave" when the service call fails.
                return key;
            }
        }

        public static Dictionary<string, string> GetLabels(List<string> labels, string language)
        {
            Dictionary<string, string> _labelSet = null;
            try
            {
                _labelSet = ClientService.Client().GetLabelsByLanguage(labels, language);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Get Labels failed", ex);
                _labelSet = new Dictionary<string, string>();
                // Builds an identity map so each requested code still has an entry. A duplicate
                // code in the list makes Add throw here, outside the try.
                foreach (string _code in labels)
                {
                    _labelSet.Add(_code, _code);
                }
            }
            return _labelSet;

        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        /// <param name="labels">The labels.</param>
        public static Dictionary<string, string> GetLabels(List<string> labels)
        {
            // Passes null as the language, not the default field used by GetLabel(key).
            return GetLabels(labels, null);
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public static Dictionary<string, Dictionary<string, string>> Labels
        {
            get
            {
                return _labels;
            }
        }

    }
}
