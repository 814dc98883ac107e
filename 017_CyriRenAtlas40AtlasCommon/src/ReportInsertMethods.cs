/*
 * Fixed catalogue of five insert methods created in the constructor. Callers first use LabelsGet
 * to collect the "@" keys, resolve them to text, and then pass the resulting dictionary to
 * LabelsUpdate. That call rebuilds every method's Label from the resolved text.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class ReportInsertMethods
    {
        private List<ReportInsertMethod> _reportInsertMethods = new List<ReportInsertMethod>();

        public ReportInsertMethods()
        {
            // Label keys are mixed with a literal separator. Only the "@" parts are looked up
            // later; " – " is copied unchanged.
            Methods.Add(new ReportInsertMethod(ReportInsertType.ColumnCount, new string[]{"@LBL216", " – ", "@LBL279"}, false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.RowCount, new string[] { "@LBL216", " – ", "@LBL280" }, false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.ReportName, new string[] { "@LBL5" }, false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.UserName, new string[] { "@LBL201" }, false));
            // TimeStamp is the only method in the catalogue flagged SingleReportOnly.
            Methods.Add(new ReportInsertMethod(ReportInsertType.TimeStamp, new string[] { "@LBL388" }, true));
        }

        public List<ReportInsertMethod> Methods
        {
            get { return _reportInsertMethods; }
        }

        public List<string> LabelsGet()
        {
            List<string> sysLabels = new List<string>();
            foreach (ReportInsertMethod insertMethod in Methods)
            {
                foreach (String sysLabel in insertMethod.Labels)
                {
                    if (sysLabel.Substring(0, 1).Equals("@")){
                        sysLabels.Add(sysLabel);
                    }
                }
            }
            return sysLabels;
        }

        /// <summary>
        /// Every method's label is rebuilt, so keys missing from the dictionary reappear as raw "@"
        /// text.
        /// </summary>
        public void LabelsUpdate(Dictionary<string, string> labels)
        {
            foreach (ReportInsertMethod insertMethod in Methods)
            {
                insertMethod.LabelsUpdate(labels);
            }
        }
    }
}
