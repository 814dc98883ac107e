/*
 * Defines the view-model node types for the query-structure tree. A connection node holds its
 * table nodes, and a table node wraps one data source with its fields and filters. A batch root
 * holds plain step entries. Only TableNode raises change notification, and only for its selection
 * state.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight; // Base class for observable objects.
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    // Contains node types for the tree.

    public abstract class NodeBase : ViewModelBase
    {

    }

    public class BatchRootNode : NodeBase
    {
        public List<BatchStepNode> Steps { get; set; }
        public BatchRootNode(List<BatchStepNode> steps)
        {
            Steps = steps;
        }
    }

    /// <summary>
    /// Unlike the other node types, BatchStepNode does not derive from NodeBase and raises no
    /// change notifications.
    /// </summary>
    public class BatchStepNode 
    {
        public string Title { get; set; }
        public BatchStepNode(string title)
        {
            Title = title;
        }
    }

    public class ConnectionNode : NodeBase
    {
        public string Name { get; set; }
        public List<TableNode> Tables { get; set; }

        public ConnectionNode(string name, List<TableNode> tables)
        {
            Name = name;
            Tables = tables;
        }
    }

    public class TableNode : NodeBase
    {
        private bool _isSelected;

        public string Name { get; set; }
        public NewDataSource Table { get; set; }
        public List<NewField> Fields { get; set; }
        public List<NewFilter> Filters { get; set; }
        public TableNode(NewDataSource table, List<NewField> fields, List<NewFilter> filters)
        {
            // Name comes from table.DisplayLabel, so a null table throws NullReferenceException
            // here.
            Name = table.DisplayLabel;
            Table = table;
            Fields = fields;
            Filters = filters;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(()=>IsSelected, ref _isSelected, value);
            }
        }
    }
}
