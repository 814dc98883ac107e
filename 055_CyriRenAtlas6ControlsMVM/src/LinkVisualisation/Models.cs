/*
 * Diagram item types for the link visualisation. Link connects any two nodes and carries a join
 * label and a description. QueryNode is a container that accepts only TableNodes, and TableNode
 * wraps a data source together with one FieldNode per field. Flag setters raise change
 * notifications so that bound diagram shapes update in place when a rebuild or toggle changes
 * them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace CyriRen.Atlas6.Controls.MVM.LinkVisualisation
{
    public class Link : ViewModelBase, ILink<object>
    {
        private bool _isShowDetails;
        private bool _isMashupLink;

        /// <summary>
        /// The explicit ILink members forward to the public Source and Target, so both views of a
        /// link always refer to the same objects.
        /// </summary>
        object ILink.Source
        {
            get { return Source; }
            set { Source = value; }
        }

        public object Target { get; set; }

        public object Source { get; set; }

        object ILink.Target
        {
            get { return Target; }
            set { Target = value; }
        }

        public string Join { get; set; }

        public string Description { get; set; }

        public bool IsShowDetails
        {
            // Details show only when they are requested and a Join label exists, so links between
            // tables never show details. Setting Join raises no notification for this property.
            get { return _isShowDetails && !string.IsNullOrEmpty(Join); }
            set { Set(() => IsShowDetails, ref _isShowDetails, value); }
        }

        public bool IsMashupLink
        {
            get { return _isMashupLink; }
            set { Set(() => IsMashupLink, ref _isMashupLink, value); }
        }
    }

    public class TableNode : ViewModelBase
    {
        private bool _isShowFields;
        private bool _isBrokenLink;
        private bool _IsSelected;

        public TableNode(NewDataSource table, ApplicationState state)
        {
            Table = table;
            State = state;
            // The field nodes are a snapshot made by ToList here, so later changes to table.Fields
            // do not appear in this list.
            Fields = table.Fields.Select(f => new FieldNode(f, state)).ToList();
        }

        public NewDataSource Table { get; set; }

        public ApplicationState State { get; set; }

        public List<FieldNode> Fields { get; set; }

        public bool IsShowFields
        {
            get { return _isShowFields; }
            set { Set(() => IsShowFields, ref _isShowFields, value); }
        }

        public bool IsBrokenLink
        {
            get { return _isBrokenLink; }
            set { Set(() => IsBrokenLink, ref _isBrokenLink, value); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { Set(() => IsSelected, ref _IsSelected, value); }
        }
    }

    public class FieldNode : ViewModelBase
    {
        public FieldNode(NewField field, ApplicationState state)
        {
            Field = field;
            State = state;
        }

        public NewField Field { get; set; }

        public ApplicationState State { get; set; }
    }

    public class QueryNode : ContainerNodeViewModelBase<TableNode>
    {
        private bool _isBrokenLink;
        public QueryNode(NewQuery query, LinkBuilderViewModel linkBuilder, IQueryNodeCallback callback)
        {
            Query = query;
            LinkBuilder = linkBuilder;
            Callback = callback;
        }

        public NewQuery Query { get; set; }

        public LinkBuilderViewModel LinkBuilder { get; set; }

        public IQueryNodeCallback Callback { get; set; }

        /// <summary>
        /// True when the wrapped query has any relation, whether it is valid or not.
        /// </summary>
        public bool HasRelation
        {
            get { return Query.Relation != null; }
        }

        /// <summary>
        /// Anything other than a TableNode is refused with false, and the base is not called for
        /// it. RemoveItem below applies the same rule.
        /// </summary>
        public override bool AddItem(object item)
        {
            return item is TableNode && base.AddItem(item);
        }

        public override bool RemoveItem(object item)
        {
            return item is TableNode && base.RemoveItem(item);
        }

        public bool IsBrokenLink
        {
            get { return _isBrokenLink; }
            set
            {
                // Written out by hand, but like Set it raises the notification only when the value
                // actually changes.
                if (_isBrokenLink != value)
                {
                    _isBrokenLink = value;
                    OnPropertyChanged(() => IsBrokenLink);
                }
            }
        }

        /// <summary>
        /// Each read builds a new command. Running it passes this node to the callback, and in
        /// LinkVisualisationViewModel that opens the edit popup with this node's LinkBuilder.
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnEdit(this);
                });
            }
        }
    }
}
