/*
 * Records, for each named content item, lists of group values under several grouping kinds, then
 * turns one grouping kind into a NameValueNodeClass tree. SetContentGroup registers items and
 * values; GroupContents places each item under a node for each of its values and hangs top-level
 * nodes from an unnamed root; GetGroupValue reads back the first recorded value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class AtlasContentGroup
    {
        public enum GroupBy { DataSource, QueryType, Dependency, Location, Value };
        /// <summary>
        /// Content name to grouping kind to its distinct values, kept in insertion order.
        /// </summary>
        private Dictionary<string, Dictionary<GroupBy, List<string>>> _contents = new Dictionary<string, Dictionary<GroupBy, List<string>>>();

        public Dictionary<string, Dictionary<GroupBy, List<string>>> Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        public void AddContent(string name)
        {
            if (!Contents.ContainsKey(name)) { Contents.Add(name, new Dictionary<GroupBy, List<string>>()); }
        }

        public void SetContentGroup(string name, GroupBy groupName, string groupValue)
        {
            AddContent(name);
            // Empty values become "root", which GroupContents maps to the root node, so
            // SetContentGroup("A", GroupBy.Location, "") puts A directly under the root.
            groupValue = (groupValue.Equals(string.Empty)) ? "root" : groupValue;

            if (!Contents[name].ContainsKey(groupName)) { Contents[name][groupName] = new List<string>(); }
            if (!Contents[name][groupName].Contains(groupValue)) { Contents[name][groupName].Add(groupValue); }
        }

        public NameValueNodeClass GroupContents(GroupBy groupBy)
        {
            NameValueNodeClass rootNode = new NameValueNodeClass(string.Empty, string.Empty, null, false);
            // One node per content name or group value, reused wherever that key appears; "root"
            // is pre-mapped to the root node.
            Dictionary<string, NameValueNodeClass> nodes = new Dictionary<string, NameValueNodeClass>();
            nodes.Add("root", rootNode);
            string name = string.Empty;
            NameValueNodeClass currNode;

            foreach (KeyValuePair<string, Dictionary<GroupBy, List<string>>> content in Contents)
            {
                if (!nodes.ContainsKey(content.Key))
                {
                    name = content.Key;
                    // A node's label is the first Value entry when one exists, otherwise its key.
                    if (content.Value.ContainsKey(GroupBy.Value)) { name = content.Value[GroupBy.Value][0]; }

                    nodes.Add(content.Key, new NameValueNodeClass(content.Key, name, null, false));
                }

                currNode = nodes[content.Key];

                List<string> nameList = null;
                if (content.Value.ContainsKey(groupBy)) { nameList = content.Value[groupBy]; }
                else
                {
                    nameList = new List<string>();
                    // Items without this grouping go under the root; the check skips them if they
                    // were already attached as a group node.
                    if (!rootNode.Children.Contains(currNode)) { rootNode.AddChild(currNode); }
                }

                foreach (string groupName in nameList)
                {
                    NameValueNodeClass groupNode = null;

                    if (!nodes.ContainsKey(groupName))
                    {
                        name = groupName;
                        if (Contents.ContainsKey(groupName) && Contents[groupName].ContainsKey(GroupBy.Value)) { name = Contents[groupName][GroupBy.Value][0]; }

                        groupNode = new NameValueNodeClass(groupName, name, null, false);
                        nodes.Add(groupName, groupNode);

                        // A group node hangs from the root only when its value is not itself
                        // content carrying this grouping; otherwise it is nested when its own
                        // entry is processed, in either order.
                        if (!Contents.ContainsKey(groupName) || (Contents.ContainsKey(groupName) && !Contents[groupName].ContainsKey(groupBy))) { rootNode.AddChild(groupNode); }
                    }

                    groupNode = nodes[groupName];
                    // An item with several values appears under each group node.
                    groupNode.AddChild(currNode);
                }
            }

            return rootNode;
        }

        public string GetGroupValue(string contentName, GroupBy groupBy)
        {
            string value = string.Empty;

            // Yields the first recorded value, or an empty string when the item or grouping is
            // absent.
            if (Contents.ContainsKey(contentName) && Contents[contentName].ContainsKey(groupBy)) { value = Contents[contentName][groupBy][0]; }

            return value;
        }

    }
}
