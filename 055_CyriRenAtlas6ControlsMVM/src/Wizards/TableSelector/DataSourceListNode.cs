/*
 * Keeps one connection's stored table list and its view nodes in step. UpdateNodes rebuilds the
 * nodes from the stored entries, looking each table up through the controller, while AddEntity,
 * RemoveTable and Move change both lists together. Move relies on node i matching entry i, which
 * holds after UpdateNodes and as long as changes go through these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// The tables one suggestion group keeps for one connection: the stored list (List) and the
    /// nodes shown for it (TableNodes), changed together.
    /// </summary>
    public class DataSourceListNode
    {
        public DataSourceListNode(SuggestionGroup suggestion, AtlasDataSourceList list)
        {
            Suggestion = suggestion;
            List = list;
            TableNodes = new List<TableNodeViewModel>();
        }

        public SuggestionGroup Suggestion { get; private set; }

        public AtlasDataSourceList List { get; private set; }

        public List<TableNodeViewModel> TableNodes { get; private set; }

        /// <summary>
        /// Rebuilds the nodes from the stored entries; a table the connection no longer has gets
        /// a disabled node.
        /// </summary>
        public void UpdateNodes(DataSourceBuilderViewModel owner, string connectionName, IAtlasController atlas)
        {
            TableNodes.Clear();
            foreach (var entry in List.DataSources)
            {
                // entity is null when the connection has no such table. The label falls back from
                // the stored label to the entity's label to the entry name: an entry named Orders
                // with an empty label and no entity shows Orders, disabled.
                var entity = atlas.EntityByName(connectionName, entry.Name);
                TableNodes.Add(new TableNodeViewModel(owner, entity)
                {
                    Name = entry.Name,
                    Label = !string.IsNullOrEmpty(entry.Label) ? entry.Label : entity != null ? entity.GetLabel() : entry.Name,
                    IsEnabled = entity != null
                });
            }
        }

        public TableNodeViewModel AddEntity(DataSourceBuilderViewModel owner, Entity entity)
        {
            var node = new TableNodeViewModel(owner, entity);
            // The entry gets a null label, so a later UpdateNodes takes the entity's label; with
            // no entity the type is null and the id is 0.
            List.AddEntry(new DataSourceEntry(node.Name, null, entity != null ? entity.DsType.ToString() : null, entity != null ? entity.Id : 0));
            TableNodes.Add(node);
            return node;
        }

        public bool ContainsTableNode(string name)
        {
            return TableNodes.Any(node => string.Equals(node.Name, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public void RemoveTable(string name)
        {
            // Every case-insensitive match is removed from both lists, duplicates included; an
            // unknown name changes nothing.
            TableNodes.RemoveAll(node => string.Equals(node.Name, name, StringComparison.InvariantCultureIgnoreCase));
            List.DataSources.RemoveAll(entry => string.Equals(entry.Name, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public void Move(int from, int to)
        {
            // Both indexes address both lists, and to is read after the removal: with [A, B, C],
            // Move(0, 2) gives [B, C] and then [B, C, A].
            var node = TableNodes[from];
            TableNodes.RemoveAt(from);
            TableNodes.Insert(to, node);

            var entry = List.DataSources[from];
            List.DataSources.RemoveAt(from);
            List.DataSources.Insert(to, entry);
        }
    }
}
