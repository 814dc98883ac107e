/*
 * Turns a stored suggestion list into one DataSourceListNode per connection, each pointing back at
 * this group, and finds or adds a connection's list by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// A named table suggestion list (one folder of list files), holding one table list per
    /// connection.
    /// </summary>
    public class SuggestionGroup
    {
        public SuggestionGroup(TableSuggestionList list)
        {
            Title = list.Title;
            IsDefault = list.IsDefault;
            // ToList makes a separate list, so lists added later through AddConnectionTableList go
            // only into ConnectionList.
            ConnectionList = list.Select(item => new DataSourceListNode(this, item)).ToList();
        }

        public string Title { get; set; }

        public bool IsDefault { get; private set; }

        public List<DataSourceListNode> ConnectionList { get; private set; }

        public DataSourceListNode GetConnectionTables(string connectionName)
        {
            // A null connection counts as empty, names match ignoring case, and null comes back
            // when none matches; AddConnectionTableList does not check this, so with duplicates
            // the first wins.
            return ConnectionList.FirstOrDefault(item =>
                (item.List.Connection ?? string.Empty).Equals(connectionName, StringComparison.InvariantCultureIgnoreCase));
        }

        public DataSourceListNode AddConnectionTableList(string connectionName, DataPlatform platform)
        {
            var list = new DataSourceListNode(this, new AtlasDataSourceList(connectionName, platform));
            ConnectionList.Add(list);
            return list;
        }
    }
}
