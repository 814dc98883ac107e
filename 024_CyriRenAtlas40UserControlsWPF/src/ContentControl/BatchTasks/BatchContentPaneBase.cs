/*
 * Serves as a base pane for batch task content. It stores an add-in and a navigation pane passed
 * at construction, and offers empty virtual hooks for task updates and pane selection changes for
 * derived panes to override.
 */
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    public class BatchContentPaneBase : AtlasUserContentControlBase
    {
        #region Properties

        protected IBatchAddIn _addIn;

        private IBatchControlPane _navigationPane;

        public IBatchControlPane NavigationPane
        {
            get
            {
                return _navigationPane;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves _addIn and NavigationPane null, so overrides must handle that
        /// case.
        /// </summary>
        public BatchContentPaneBase()
        {

        }

        public BatchContentPaneBase( IBatchAddIn addIn, IBatchControlPane navigationPane )
        {
            _addIn = addIn;
            _navigationPane = navigationPane;
        }
        #endregion

        /// <summary>
        /// The body is empty, so nothing happens unless a derived pane overrides it.
        /// </summary>
        public virtual void BatchTaskUpdated(BatchTask task)
        {
        }

        public virtual void OnPaneSelectionChanged( object content )
        {

        }

        public virtual void UpdateBatchTask(BatchTask task)
        {
        }
       
    }
}
