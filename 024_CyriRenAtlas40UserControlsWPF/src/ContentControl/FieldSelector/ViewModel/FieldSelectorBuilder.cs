/*
 * Fills a bound node collection with a tree of data sources for a field picker, or with a single
 * message node instead. Build first rebuilds each data source's children (selected fields, then
 * the available-fields node and the relations group) and only then prunes the tree against the
 * filter text, so filtering works on fresh children. The supported-type list, set separately,
 * decides which fields BuildField passes through, and one info node is reused for every message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel {
    public class FieldSelectorBuilder {
        private readonly ObservableCollection<NodeViewModel> _bindingSource;
        private readonly List<string> _supportedFieldTypes = new List<string>();
        /// <summary>
        /// One node is reused for every message, so SetMessage can relabel it while it is shown.
        /// </summary>
        private readonly InfoNodeViewModel _infoNode = new InfoNodeViewModel("");
        
        private string _filterText;

        public FieldSelectorBuilder(ObservableCollection<NodeViewModel> bindingSource) {
            _bindingSource = bindingSource;
        }

        public string FilterText {
            // Null reads as empty and the text is lower-cased, so Filter hands IsMatch lower-case
            // input.
            get { return (_filterText ?? "").ToLower(); }
            set { _filterText = value; }
        }

        public bool IsShowFieldMainTables { get; set; }

        public void BuildMessageNode(string message) {
            _bindingSource.Clear();
            _bindingSource.Add(_infoNode);
            _infoNode.Label = message;
        }

        public void SetMessage(string message) {
            _infoNode.Label = message;
        }

        public void BuildErrorNode(Exception exception) {
            BuildMessageNode("Error: " + exception.Message);
        }

        public void Build(List<DataSourceViewModel> dataSources, bool forceRebuild) {
            _bindingSource.Clear();
            foreach (DataSourceViewModel dataSource in dataSources) {
                BuildDataSource(dataSource, forceRebuild);
            }
            var allNodes = dataSources.Select(item => item as NodeViewModel).ToList();
            // Only top-level data sources that pass Filter are added, and Filter has already
            // pruned their subtrees in place.
            _bindingSource.AddRange(allNodes.Where(Filter));
        }

        private bool Filter(NodeViewModel node) {
            if (string.IsNullOrWhiteSpace(FilterText)) {
                return true;
            }
            // A matching node keeps its whole subtree untouched.
            if (node.IsMatch(FilterText)) {
                return true;
            }

            // Iterates over a copy because RemoveChild changes Children during the loop; a node
            // that does not match survives only if at least one child survives, so a data source
            // with no matching descendant is dropped.
            foreach (NodeViewModel child in node.Children.ToList()) {
                if (!Filter(child)) {
                    node.RemoveChild(child);
                }
            }

            return node.Children.Count > 0;
        }

        public void SetSupportedFieldTypes(List<string> acceptedTypes) {
            _supportedFieldTypes.Clear();
            // Null and blank entries are dropped, so a list holding only blanks leaves this empty
            // and BuildField then accepts every type.
            _supportedFieldTypes.AddRange(acceptedTypes.Where(str => !string.IsNullOrWhiteSpace(str)));
        }

        private void BuildDataSource(DataSourceViewModel dataSource, bool forceRebuild) {
            dataSource.ClearChildren();

            var availableFieldNode = BuildDataSourceAvailableField(dataSource);
            var relationsGroupNode = BuildDataSourceRelationGroup(dataSource);

            foreach (FieldViewModel field in dataSource.SelectedFields) {
                dataSource.AddChild(BuildField(field));
            }

            // On a forced rebuild both group nodes start collapsed.
            if (forceRebuild && availableFieldNode != null) availableFieldNode.IsExpanded = false;
            if (forceRebuild && relationsGroupNode != null) relationsGroupNode.IsExpanded = false;

            dataSource.AddChild(availableFieldNode);
            dataSource.AddChild(relationsGroupNode);
        }

        private NodeViewModel BuildField(FieldViewModel field) {
            // An empty list means no restriction; otherwise the match is an exact, case-sensitive
            // string compare, e.g. supported {"String"} rejects a field of type "string" by
            // returning null.
            var typeIsSupported = _supportedFieldTypes.Count == 0 || _supportedFieldTypes.Contains(field.Type);
            if (!typeIsSupported) {
                return null;
            }
            return field;
        }

        private NodeViewModel BuildDataSourceRelationGroup(DataSourceViewModel dataSource) {
            var relationsGroupsNode = dataSource.RelationsGroupNode;
            relationsGroupsNode.BuildChildren();

            return relationsGroupsNode;
        }

        private NodeViewModel BuildDataSourceAvailableField(DataSourceViewModel dataSource) {
            var availableFieldNode = dataSource.AvailableFieldNode;
            availableFieldNode.ClearChildren();

            foreach (FieldViewModel field in availableFieldNode.Fields) {
                availableFieldNode.AddChild(BuildField(field));
            }

            return availableFieldNode;
        }
    }
}
