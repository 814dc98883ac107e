/*
 * Report group with a key and label that start as empty strings, a list of items and a list of
 * total rows. TotalRows has no setter, so rows are added to the returned list, while Items can be
 * replaced wholesale.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class Group 
    {
        private string _key = "";
        private string _label = "";
        private List<GroupItem> _items = new List<GroupItem>();
        private List<TotalRow> _totalRows = new List<TotalRow>();

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Label 
        { 
            get { return _label; }
            set { _label = value; }
        }

        public List<GroupItem> Items
        {
            [DebuggerStepThrough]
            get { return _items; }
            [DebuggerStepThrough]
            set { _items = value; }
        }

        public List<TotalRow> TotalRows
        {
            get { return _totalRows; }
        }
    }
}
