/*
 * Lookup variant of the runtime host. It registers a lookup content control plus five generic
 * snapshot controls, so RefreshControl can fill them, and marks its query type as Lookup. The
 * query is read back from the lookup control. It is passed to every handler attached through Obc
 * when InsertLookupValue runs, and any exception is shown in a message box.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserControlDataviewLookup
    {

        #region "@protected data members"

        protected CtpAotButtonClick _okButtonClick;
        protected CtpAotButtonClick _applyButtonClick;
        protected CtpCancelButtonDelegate _cancelButtonClick;

        #endregion
        
        #region "@constructCnt"

        public AtlasUserControlDataviewLookup()
        {
            InitializeComponent();

            // The grid from the XAML becomes the control's content once InitializeComponent has
            // created it.
            this.Content = MainGrid;
            // The LookupDataview entry must exist because both BuildQuery and RefreshControl index
            // it directly.
            this.RunTimeControl.Add(AtlasContentControlType.LookupDataview, new AtlasUserContentControlLookupDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview0, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview1, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview2, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview3, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview4, new AtlasUserContentControlDataview(this));

            // Runs after all six entries are added, so the host receives the full set.
            ContentControlAdd(this.RunTimeControl);
            QueryType = QueryType.Lookup;
        }
        #endregion

        #region "@protected functions"
        private Query BuildQuery()
        {
            return ((AtlasUserContentControlLookupDataview)this.RunTimeControl[AtlasContentControlType.LookupDataview]).Query;
        }
        #endregion

        internal void InsertLookupValue()
        {
            try
            {
                // notify the control at top
                this._okButtonClick(this.BuildQuery());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }

        #region @public attributes

        public CtpAotButtonClick Obc
        {
            set
            {
                // Assigning through this setter adds a handler rather than replacing it. The
                // getter returns the combined delegate.
                this._okButtonClick += value;
            }
            get
            {
                return this._okButtonClick;
            }
        }
        public CtpAotButtonClick Abc
        {
            set
            {
                // Same additive behaviour as Obc, applied to the apply-button delegate.
                this._applyButtonClick += value;
            }
            get
            {
                return this._applyButtonClick;
            }
        }
        #endregion

    }
}
