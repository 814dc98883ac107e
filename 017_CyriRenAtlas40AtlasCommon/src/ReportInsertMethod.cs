/*
 * One insertable report item whose display label is built from an ordered list of parts. Parts
 * starting with "@" are system label keys; the others are literal text. LabelsUpdate resolves keys
 * through a dictionary and concatenates the parts. Label stays empty until LabelsUpdate or
 * SysLabelUpdate is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class ReportInsertMethod
    {
        private string[] _sysLabel;
        private ReportInsertType _insertType;

        private string _label = String.Empty;
        private bool _singleReportOnly = false;

        public ReportInsertMethod(ReportInsertType insertType, string[] sysLabel, bool singleReportOnly)
        {
            _sysLabel = sysLabel;
            _insertType = insertType;
            _singleReportOnly = singleReportOnly;
        }

        public string Label
        {
            get { return _label; }
        }

        /// <summary>
        /// Concatenates the given values as they are, with no key lookup: {"Count", " – ", "Rows"}
        /// gives "Count – Rows".
        /// </summary>
        public void SysLabelUpdate(string[] values)
        {
            _label = String.Concat(values);
        }

        public string[] Labels
        {
            get { return _sysLabel; }
        }

        public bool SingleReportOnly
        {
            get { return _singleReportOnly; }
        }

        internal void LabelsUpdate(Dictionary<string, string> labels)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string label in _sysLabel)
            {
                if (labels.ContainsKey(label))
                {
                    sb.Append(labels[label]);
                }
                else
                {
                    sb.Append(label);
                }
            }
            
            _label = sb.ToString();
        }
    }
}
