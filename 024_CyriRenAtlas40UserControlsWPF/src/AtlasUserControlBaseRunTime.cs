/*
 * Drives the runtime view of a query: a lookup pane when needed, followed by up to five snapshot
 * panes. Snapshot query types map to content-control types through a registry filled in the
 * constructor. Unknown types fall back to the generic dataview control. RefreshControl gathers the
 * snapshots, swaps any slot control whose type no longer fits, and hides empty slots. It then sets
 * the headers and icons and recomputes the pane height. Derived controls must fill RunTimeControl
 * with the SnapshotDataview0–4 entries, and LookupDataview for lookup queries, before
 * RefreshControl runs.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using IC = System.ComponentModel;
using BatchTaskDesigner;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseRunTime : AtlasUserControlBase
    {
        #region "@protected data members"
        /// <summary>
        /// Shared with derived classes, which add their slot controls in their constructors.
        /// RefreshControl replaces entries in place when it swaps a control.
        /// </summary>
        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> _control =
            new Dictionary<AtlasContentControlType, IAtlasUserContentControl>();

        /// <summary>
        /// Maps a snapshot's query type to the control type built for its slot. Olap shares the
        /// generic dataview control.
        /// </summary>
        private Dictionary<Dataview.DataviewQueryType, Type> _snapShotTaskPaneQueryType = new Dictionary<Dataview.DataviewQueryType, Type>();
        #endregion

        #region "@public data members"
        #endregion "@public data members"

        #region "@static members"
        /// <summary>
        /// Header template for a snapshot whose query cannot be resolved. Its "%1" is replaced by
        /// the snapshot's formula string.
        /// </summary>
        public static string STR_MISSING_ITEM = AtlasLabelResource.GetLabel("@LBL320");
        #endregion

        public AtlasUserControlBaseRunTime()
            : base()
        {
            // Set the defaults for task pane types
            RegisterTaskPaneType(Dataview.DataviewQueryType.Balance, typeof(CyriRen.Atlas40.UserControlsWPF.ContentControl.AtlasUserContentControlDataviewBalance));
            RegisterTaskPaneType(Dataview.DataviewQueryType.Table, typeof(CyriRen.Atlas40.UserControlsWPF.ContentControl.AtlasUserContentControlDataviewTable));
            RegisterTaskPaneType(Dataview.DataviewQueryType.Dataview, typeof(CyriRen.Atlas40.UserControlsWPF.ContentControl.AtlasUserContentControlDataview));
            RegisterTaskPaneType(Dataview.DataviewQueryType.Olap, typeof(CyriRen.Atlas40.UserControlsWPF.ContentControl.AtlasUserContentControlDataview));
        }

        #region @protected functions

        #endregion

        #region public attributes

        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> RunTimeControl
        {
            get
            {
                return this._control;
            }
            set
            {
                this._control = value;
            }
        }

        public int ActivePaneIndex
        {
            get { return NavigationPane.SelectedIndex; }
            set
            {
                // Compares against the number of visible panes, not against pane positions. With
                // panes visible, hidden, visible, the count is 2, so a value of 2 is ignored.
                // Negative values are not filtered.
                int count = NavigationPane.Items.OfType<PaneItem>().Count<PaneItem>(pane => pane.Visibility == Visibility.Visible);
                if (value < count)
                {
                    NavigationPane.SelectedIndex = value;
                }
            }
        }
        #endregion public attributes
        #region public functions

        private void RegisterTaskPaneType(Dataview.DataviewQueryType queryType, Type taskPaneType)
        {
            // A later registration for the same query type overwrites the earlier one.
            this._snapShotTaskPaneQueryType[queryType] = taskPaneType;
        }
        private Type GetTaskPaneTypeFromSnapshot(Dataview snapShot)
        {
            Type type = null;
            // A null snapshot returns null. A query type that was never registered gets the
            // generic dataview control.
            if (snapShot != null && !this._snapShotTaskPaneQueryType.TryGetValue(snapShot.QueryType, out type))
            {
                type = typeof(CyriRen.Atlas40.UserControlsWPF.ContentControl.AtlasUserContentControlDataview);
            }
            return type;
        }
        public void RefreshControl(Query query)
        {
            this.DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);
            PaneItem[] newPaneItems;
            Int32 index = 0;
            Int32 count = 0;
            DataConnection dc = Client.GetDataConnection(query.DataConnection.Name);
            this.DataConnectionSelected = dc;
            // For lookups, slot 0 holds the lookup control and index becomes 1. Every snapshot
            // pane therefore sits one position later.
            Boolean isLookup = query.QueryType.Equals(QueryType.Lookup);

            //first case for lookup Dataview
            if (isLookup)
            {
                ((AtlasUserContentControlLookupDataview)((IAtlasUserContentControl)(this.RunTimeControl[(AtlasContentControlType.LookupDataview)]))).Query = query;
                index = 1;
            }

            //handling snapshot control
            AtlasContentControlType[] snapShotTypes = new AtlasContentControlType[]
                                            {
                                                AtlasContentControlType.SnapshotDataview0,
                                                AtlasContentControlType.SnapshotDataview1,
                                                AtlasContentControlType.SnapshotDataview2,
                                                AtlasContentControlType.SnapshotDataview3,
                                                AtlasContentControlType.SnapshotDataview4
                                            };
            Int32 snapShotTypesIndex = 0;
            List<Dataview> snapShotsToBeDisplayed = new List<Dataview>();
            // When the selection delegate is set, snapshots are collected from every returned
            // query in order. Otherwise they come from this query alone. Null snapshots are
            // dropped in both cases.
            if (this.GetQueriesAtSelection != null)
            {
                List<Query> queriesToBeExecuted = this.GetQueriesAtSelection();
                foreach (Query queryToBeExecuted in queriesToBeExecuted)
                {
                    snapShotsToBeDisplayed.AddRange(queryToBeExecuted.Snapshots.Where<Dataview>(snapshot => snapshot != null));
                }
            }
            else
            {
                snapShotsToBeDisplayed.AddRange(query.Snapshots.Where<Dataview>((Dataview snapshot) => snapshot != null));
            }

            // ensure we won't exceed case pane size
            count = snapShotTypes.Length;
            // The list is cut to exactly five entries and then padded with null. Seven snapshots
            // keep the first five. Two snapshots gain three null entries.
            if (snapShotsToBeDisplayed.Count > count)
            {
                snapShotsToBeDisplayed.RemoveRange(count, snapShotsToBeDisplayed.Count - count);
            }

            // if fewer snapshot
            while (snapShotsToBeDisplayed.Count < count)
            {
                snapShotsToBeDisplayed.Add(null);
            }

            // Get case and snapshots
            foreach (Dataview dataview in snapShotsToBeDisplayed)
            {
                // The list position doubles as the slot number, so the first snapshot always goes
                // to SnapshotDataview0.
                AtlasContentControlType dataviewType = snapShotTypes[snapShotTypesIndex];
                IAtlasContentControlDataview existingDataview = (IAtlasContentControlDataview)this.RunTimeControl[dataviewType];

                if (dataview != null)
                {
                    Type taskPaneTypeWanted = this.GetTaskPaneTypeFromSnapshot(dataview);
                    // The slot counts as empty when its entry in RunTimeControl is null.
                    bool doesntMatchType = existingDataview == null;
                    bool isTypeDifferent = existingDataview != null && !taskPaneTypeWanted.IsInstanceOfType(existingDataview);
                    // The pane control is swapped only when the snapshot needs a different control
                    // type. The new control takes over the old IPanel, or for an empty slot the pane
                    // of that slot, and is set on the navigation pane.
                    if (doesntMatchType || isTypeDifferent)
                    {
                        // The new control is created through a constructor that takes this host as
                        // its single argument.
                        existingDataview = (IAtlasContentControlDataview)Activator.CreateInstance(taskPaneTypeWanted, new object[] { this });
                        ((IAtlasUserContentControl)existingDataview).IPanel = doesntMatchType ? snapShotTypesIndex + index : this.RunTimeControl[dataviewType].IPanel;
                        this.RunTimeControl[dataviewType] = (IAtlasUserContentControl)existingDataview;
                        // Puts the replacement control on the navigation pane so that it shows in
                        // place of the old one.
                        this.NavigationPaneSet(this.RunTimeControl[dataviewType]);
                    }
                }

                // A null dataview clears the slot. An empty slot has nothing to clear.
                if (existingDataview != null)
                {
                    existingDataview.Dataview = dataview;
                }

                snapShotTypesIndex++;
            }

            #region configure a pane's visibility and content
            // configure a pane's visibility and content
            newPaneItems = new PaneItem[NavigationPane.Items.Count];

            // get a copy of the array
            for (count = 0; count < NavigationPane.Items.Count; count++)
            {
                newPaneItems[count] = NavigationPaneGet(count);
            }

            // now the visibility
            count = index;
            // Pane at position count shows snapshot count minus index. This relies on the
            // navigation pane holding no more than index plus five items. The lookup pane's
            // visibility is left unchanged.
            for (; count < newPaneItems.Length; count++)
            {
                newPaneItems[count].Visibility = snapShotsToBeDisplayed[count - index] == null ? Visibility.Hidden : Visibility.Visible;
            }

            // ------------------- end get case and snapshots
            ///now for the labels
            count = 0;
            // Only visible panes get a header and icons. Hidden slots keep whatever they already
            // had.
            for (; count < newPaneItems.Length; count++)
            {
                if (newPaneItems[count].Visibility == Visibility.Visible)
                {
                    // first case
                    if (count.Equals(0) && index.Equals(1))
                    {
                        String label = ClientHelper.GetQueryTypeLabel(QueryType.Lookup);
                        NavigationPaneHelper.SetHeaderText(newPaneItems[count], label);
                        NavigationPaneHelper.SetIcon(newPaneItems[count], ((ClientUtility.ImageStringGet(label, ClientUtility.ImageSize._24, ClientUtility.ImageType.Query))));
                        NavigationPaneHelper.SetSmallIcon(newPaneItems[count], ((ClientUtility.ImageStringGet(label, ClientUtility.ImageSize._16, ClientUtility.ImageType.Query))));
                    }
                    else
                    {

                        // Resolves the snapshot's query against the current data connection. Null
                        // means it could not be found.
                        Query q = AtlasUserControlIO.GetSnapshotQuery(snapShotsToBeDisplayed[count - index], dc);

                        if (q != null)
                        {
                            QueryType snapQueryType = q.QueryType;
                            String snapQueryAttributeLabel = null;
                            if (q.Attributes.TryGetValue(AtlasQueryAttributeName.PANE_HEADER, out snapQueryAttributeLabel))
                            {
                                // An empty pane header is treated as absent, so the query name is
                                // used instead.
                                snapQueryAttributeLabel = String.IsNullOrEmpty(snapQueryAttributeLabel) ? null : snapQueryAttributeLabel;
                            }
                            String queryLabel = null;
                            // The parent query's label is copied onto the snapshot query. The
                            // header shown below does not read it.
                            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.Label, out queryLabel))
                            {
                                q.Attributes[AtlasQueryAttributeName.Label] = queryLabel;
                            }


                            if (snapQueryAttributeLabel == null)
                            {
                                q.Attributes.TryGetValue(AtlasQueryAttributeName.QUERYNAME, out snapQueryAttributeLabel);
                            }

                            NavigationPaneHelper.SetHeaderText(newPaneItems[count], snapQueryAttributeLabel);

                            // If the 24-pixel image lookup throws, the icon is taken from IconGet
                            // instead. The 16-pixel icon has no such fallback.
                            try
                            {
                                NavigationPaneHelper.SetIcon(newPaneItems[count], ((ClientUtility.ImageStringGet(snapQueryType.ToString(), ClientUtility.ImageSize._24, ClientUtility.ImageType.Query))));
                            }
                            catch
                            {
                                NavigationPaneHelper.SetIcon(newPaneItems[count], ClientUtility.IconGet(snapQueryType.ToString(), 24));
                            }
                            NavigationPaneHelper.SetSmallIcon(newPaneItems[count], ClientUtility.IconGet(snapQueryType.ToString(), 16));
                        }
                        else
                        {
                            NavigationPaneHelper.SetHeaderText(newPaneItems[count], STR_MISSING_ITEM.Replace("%1", snapShotsToBeDisplayed[count - index].FormulaString));
                        }
                    }
                }
            }
            #endregion

            // Called last, after every pane's visibility and header are final.
            NavigationPaneHeightSet();
        }
        #endregion
    }
}
