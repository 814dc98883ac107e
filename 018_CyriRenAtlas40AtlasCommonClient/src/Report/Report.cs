/*
 * Carries a report's setup: its name, a data-area id, the output columns, a boolean flag and
 * drill-down criteria. The name and data-area id default to empty strings. The criteria dictionary
 * starts empty, and the output column list stays null until it is assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    [Serializable]
    public class Report
    {
        public Report()
        {
        }

        public Report(string name)
        {
            _name = name;
        }

        [DataMember]
        private List<Column> _outputColumns;

        protected string _name = string.Empty;
        protected string _dataAreaId = string.Empty;
        protected bool _nude = false;
        
        [DataMember]
        protected Dictionary<string, List<DataSourceFieldValue>> _drillDownCriteria = new Dictionary<string, List<DataSourceFieldValue>>();

        public bool Nude
        {
            get { return _nude; }
            set { _nude = value; }
        }

        public Dictionary<string, List<DataSourceFieldValue>> DrillDownCriteria
        {
            get { return _drillDownCriteria; }
            set { _drillDownCriteria = value; }
        }

        public string DataAreaId
        {
            get { return _dataAreaId; }
            set { _dataAreaId = value; }
        }

        public List<Column> OutputColumns
        {
            get { return _outputColumns; }
            set { _outputColumns = value; }
        }
    }
}
