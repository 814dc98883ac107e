/*
 * Builds a WPF navigator control that shows one set of document contents in three navigation
 * panes, each grouping them a different way: by data source, by location and by connection. Each
 * pane wraps a QueryNavigationView whose view model gets the contents together with one grouping
 * method. That method turns the contents into NodeViewModel trees, made of group nodes holding
 * query or plain content children. Pane titles use labels read once in the static constructor, so
 * those labels must resolve before any instance can be built. Separately, BuildDependencyTree
 * reorders a content list in place into a save order, a topological sort over RefersTo attributes
 * on query range fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Win32;

using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using AxType = CyriRen.Atlas40.AtlasCommon.AxType;

using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.View;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserControlNavigator : AtlasUserControlBase
    {
        /// <summary>
        /// Resource ids handed to AtlasLabelResource.GetLabels; the resolved texts land in the
        /// public static fields below.
        /// </summary>
        private const string StrViewPrefixId = "@LBL395";
        private const string StrDataSourceId = "@LBL58";
        private const string StrLocationId = "@LBL222";
        private const string StrConnectionId = "@LBL270";

        public static string StrViewPrefix;
        public static string StrDataSource;
        public static string StrLocation;
        public static string StrConnection;

        /// <summary>
        /// Runs once before the type is first used. The dictionary indexer throws if GetLabels
        /// returns no entry for an id, and an exception here makes the whole type unusable.
        /// </summary>
        static AtlasUserControlNavigator()
        {
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>() { StrViewPrefixId, StrDataSourceId, StrLocationId, StrConnectionId });
            StrViewPrefix = labels[StrViewPrefixId];
            StrDataSource = labels[StrDataSourceId];
            StrLocation = labels[StrLocationId];
            StrConnection = labels[StrConnectionId];
        }

        /// <summary>
        /// All three view models receive the same contents sequence. The panes appear in the order
        /// they are added further down: data source, then location, then connection.
        /// </summary>
        public AtlasUserControlNavigator(AIState aiState, IEnumerable<DocumentContent> contents)
            : base(aiState)
        {
            try
            {
                InitializeComponent();

                // Data source navigation pane

                var byTable = new QueryNavigationView(this, new QueryNavigationViewModel(contents, GroupByTable));
                // Title is the view prefix, a colon and the pane label; the same icon path is
                // passed for both image arguments.
                var byTabletem = NavigationPaneHelper.CreatePaneItem(StrViewPrefix + ": " + StrDataSource, "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/axdata.ico", "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/axdata.ico", byTable);
                // Location navigation pane

                var byLocation = new QueryNavigationView(this, new QueryNavigationViewModel(contents, GroupByLocation));
                var byLocationItem = NavigationPaneHelper.CreatePaneItem(StrViewPrefix + ": " + StrLocation, "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/query.ico", "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/query.ico", byLocation);

                // Connection navigation pane
                var byConnection = new QueryNavigationView(this, new QueryNavigationViewModel(contents, GroupByConnection));
                var byConnectionItem = NavigationPaneHelper.CreatePaneItem(StrViewPrefix + ": " + StrConnection, "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/R_drilldown16A.ico", "pack://application:,,,/CyriRen.Atlas40.Resources;component/images/R_drilldown16A.ico", byConnection);

                NavigationPane.Items.Add(byTabletem);
                NavigationPane.Items.Add(byLocationItem);
                NavigationPane.Items.Add(byConnectionItem);
                QueryType = QueryType.None;
            }
            catch (Exception e)
            {
                // Logs and then rethrows with a bare throw, so the caller still sees the failure
                // with its original stack trace.
                AtlasEventLog.Write(@"Failed to construct AtlasUserControlNavigator: " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// A directed edge from a content name to the name it refers to; BuildDependencyTree is the
        /// only code shown that uses it.
        /// </summary>
        internal struct Edge
        {
            public string From { get; set; }
            public string To { get; set; }

            public Edge(string from, string to)
                : this()
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// Generates a label for the query content based on its query type and name
        /// </summary>
        /// <param name="content">query content</param>
        /// <returns>label</returns>
        private static string GetGroupByConnectionLabel(DocumentContent content)
        {
            // Any exception, such as a null Query, drops the type prefix and returns the bare
            // content name.
            try
            {
                var contentTypeName = content.Query.QueryType.ToString();
                var name = content.Name;

                return string.Format("{0} - {1}", contentTypeName, name);
            }
            catch
            {
                return content.Name;
            }
        }

        /// <summary>
        /// Generates a label for the query content based on its query type, name, and connection name.
        /// </summary>
        /// <param name="content">query content</param>
        /// <returns>label</returns>
        private static string GetGroupByLocationLabel(DocumentContent content)
        {
            try
            {
                var contentTypeName = content.Query.QueryType.ToString();
                var name = content.Name;
                // A null DataConnection throws here, and the catch below then falls back to just
                // the content name.
                var connectionName = content.Query.DataConnection.Name;

                return string.Format("{0} - {1} ({2})", contentTypeName, name, connectionName);
            }
            catch
            {
                return content.Name;
            }
        }

        /// <summary>
        /// Generates a label for the query content based on its location, name, and connection name.
        /// </summary>
        /// <param name="content">query content</param>
        /// <returns>label</returns>
        private static string GetGroupByTableLabel(DocumentContent content)
        {
            try
            {
                // A null Location is formatted as an empty string, giving a label such as " - Name
                // (Conn)".
                var location = content.Location;
                var name = content.Name;
                var connectionName = content.Query.DataConnection.Name;

                return string.Format("{0} - {1} ({2})", location, name, connectionName);
            }
            catch
            {
                return content.Name;
            }
        }

        /// <summary>
        /// Groups the content by connection
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        private static IEnumerable<NodeViewModel> GroupByConnection(IEnumerable<DocumentContent> entries)
        {
            var groups = new List<NodeViewModel>();
            // Add query entries, grouped by connection
            var disrinct = entries.Where(e => e.Query != null).GroupBy(e => (e.Query.DataConnection != null ? e.Query.DataConnection.Name : "No connection"));

            // Contents without a query come first as top-level leaves, ahead of every connection
            // group.
            groups.AddRange(entries.Where(e => e.Query == null).Select(e => new DocumentContentNodeViewModel(e.Name, e)));

            foreach (var g in disrinct)
            {
                var node = new GroupNodeViewModel(g.Key);
                foreach (var c in g)
                {
                    var childNode = new QueryNodeViewModel(GetGroupByConnectionLabel(c), c.Query, c);
                    node.AddChild(childNode);
                }
                groups.Add(node);
            }

            return groups;
        }

        /// <summary>
        /// Groups the content by location
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        private static IEnumerable<NodeViewModel> GroupByLocation(IEnumerable<DocumentContent> entries)
        {
            try
            {
                // Unlike the connection pane, every content, with or without a query, ends up
                // inside a location group node.
                var distinct = entries.GroupBy(group => group.Location);
                var groups = new List<NodeViewModel>();

                foreach (var g in distinct)
                {
                    GroupNodeViewModel node = new GroupNodeViewModel(g.Key);

                    foreach (var c in g)
                    {
                        NodeViewModel childNode;
                        if (c.Query != null)
                            childNode = new QueryNodeViewModel(GetGroupByLocationLabel(c), c.Query, c);
                        else
                            childNode = new DocumentContentNodeViewModel(c.Name, c);

                        node.AddChild(childNode);
                    }

                    groups.Add(node);
                }

                return groups;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("AtlasUserControlNavigator.GroupByLocation failed: " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Groups the content by data source
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        private IEnumerable<NodeViewModel> GroupByTable(IEnumerable<DocumentContent> contents)
        {
            // An instance method because the key selector calls Client. Contents with a query are
            // keyed by data source, and those without one by an empty string.
            try
            {
                var distinct = contents.GroupBy(e => {
                    if (e.Query != null)
                    {
                        // This is read outside the inner try, so a null PrimaryDataSource reaches
                        // the outer catch and is logged and rethrown.
                        var dataSource = e.Query.PrimaryDataSource.Name;
                        try
                        {
                            var connectionName = e.Query.DataConnection.Name;
                            // If the lookup succeeds, the key combines the object's Label
                            // attribute with the data source name, for example label L and data
                            // source T give "L (T)". A failed lookup, including a null
                            // DataConnection, falls back to the plain data source name.
                            AxType.Aot aot = Client.AotByName(connectionName, dataSource);
                            if (aot != null)
                                return string.Format(@"{0} ({1})", aot.Attributes[@"Label"], dataSource);
                            else
                                return dataSource;
                        }
                        catch
                        {
                            return dataSource;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                });

                var groups = new List<NodeViewModel>();

                // The grouping is deferred, so each of the two queries over distinct runs the key
                // selector again, including the Client lookups. The empty-key group is placed
                // first, with its members as top-level nodes rather than inside a group.
                var noDS = distinct.Where(g => string.IsNullOrEmpty(g.Key)).FirstOrDefault();
                if (noDS != null)
                    foreach (var c in noDS)
                    {
                        NodeViewModel childNode;
                        // A query can land in the empty-key group when its data source name is
                        // empty, so the query check is still needed here.
                        if (c.Query != null)
                            childNode = new QueryNodeViewModel(GetGroupByTableLabel(c), c.Query, c);
                        else
                            childNode = new DocumentContentNodeViewModel(c.Name, c);
                        groups.Add(childNode);
                    }

                foreach (var g in distinct.Where(g => !string.IsNullOrEmpty(g.Key)))
                {
                    GroupNodeViewModel node = new GroupNodeViewModel(g.Key);

                    foreach (var c in g)
                    {
                        NodeViewModel childNode;
                        if (c.Query != null)
                            childNode = new QueryNodeViewModel(GetGroupByTableLabel(c), c.Query, c);
                        else
                            childNode = new DocumentContentNodeViewModel(c.Name, c);

                        node.AddChild(childNode);
                    }

                    groups.Add(node);
                }
                return groups;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("AtlasUserControlNavigator.GroupByTable failed: " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Builds a dependency list for the query contents in a specified order.  The order is an indication to which query content should be saved first.
        /// </summary>
        /// <param name="contents"></param>
        public static void BuildDependencyTree(List<DocumentContent> contents)
        {
            // sorted is the queue of names that are ready to place, and nosuccessors collects the
            // final save order.
            List<string> sorted = new List<string>();
            List<string> nosuccessors = new List<string>();

            // nodes holds the names not yet placed; edges holds one entry for each RefersTo
            // attribute found.
            var nodes = new List<string>(contents.Select(c => c.Name));
            var edges = new List<Edge>();

            foreach (var content in contents.Where(c => c.Query != null))
            {
                foreach (FieldString range in content.Query.GetRangeFields())
                {
                    string refersTo;
                    if (range.Attributes.TryGetValue(@"RefersTo", out refersTo))
                    {
                        // Substring(1) drops the first character of the value, so each RefersTo
                        // value needs at least one character or Substring throws.
                        edges.Add(new Edge(content.Name, refersTo.Substring(1)));
                    }
                }
            }

            // Iterates over a copy so that nodes can be changed inside the loop; contents that
            // refer to nothing are ready at once.
            foreach (var node in nodes.ToList())
                if (!edges.Exists(e => e.From == node))
                {
                    nodes.Remove(node);
                    sorted.Add(node);
                }

            // Example: A refers to B, and B refers to nothing. B starts in the queue; taking B
            // removes the edge A to B, which frees A, so the order is B, A. Names in a cycle, or
            // that refer to a name not among the contents, never get freed and are left out.
            while (sorted.Count > 0)
            {
                string n = sorted[0];
                sorted.RemoveAt(0);
                nosuccessors.Add(n);
                // Once n is placed, edges pointing at it are dropped, which can free the contents
                // that depended on it.
                edges.RemoveAll(e => e.To == n);

                foreach (var node in nodes.ToList())
                    if (!edges.Exists(e => e.From == node))
                    {
                        nodes.Remove(node);
                        sorted.Add(node);
                    }
            }

            // Reorder the list in place to the save order; contents left out of the order keep their relative place at the end.
            var ordered = contents.OrderBy(c =>
            {
                // Contents missing from the order sort last, and OrderBy is stable, so ties keep
                // their existing order.
                int index = nosuccessors.IndexOf(c.Name);
                return index < 0 ? int.MaxValue : index;
            }).ToList();
            // ordered was already materialized by ToList, so clearing contents does not empty it
            // before it is copied back.
            contents.Clear();
            contents.AddRange(ordered);
        }
    }
}
