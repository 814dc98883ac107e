using System;
using System.Collections.Generic;
using Microsoft.Office.Tools;
using stdole;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AIBase.BatchTasks;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase
    {
        /// <summary>
        /// The constructor the VSTO host's add-in chains to: sets up the caches, the process
        /// indicator frames and the batch actions the add-in supports.
        /// </summary>
        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
            ATLAS_BUILD_NUMBER = AtlasVersion.VersionNumber();
            ATLAS_TASK_PANES_TITLE = AtlasAddInVersion;
            _statusProcessIndicator = new[] { "|", "/", "-", "\\" };
            _dependencyTree = new Dictionary<int, DirectedAcyclicGraph<string>>();
            _snapShotCache = new Dictionary<string, QueryResult>();
            _ribbonIconCache = new Dictionary<string, IPictureDisp>();
            _actionTaskFactory = new ActionTaskFactory();
            _taskPatternActions = new ActionTaskPatterns();
            InitializeActionTasks();
        }

        /// <summary>
        /// Points every query stored in the document at another data connection.
        /// </summary>
        public void DataConnectionNameReplaceAll(string currentConnectionName, string replaceWithConnectionName)
        {
            DataConnectionNameReplaceAllXMLPart(currentConnectionName, replaceWithConnectionName);
        }

        /// <summary>
        /// Lets the user pick the data connection the document's reports move to.
        /// </summary>
        public void ReportDataConnectionChange()
        {
            var dataConnectionSelect = new DataConnectionSelect
                                           {
                                               WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                                           };
            dataConnectionSelect.OnDataConnectionReplaceAll += DataConnectionNameReplaceAll;
            dataConnectionSelect.ReplaceAllEnabled = true;
            dataConnectionSelect.DataConnections = Client(true).DataConnections();
            dataConnectionSelect.ShowDialog();
        }

        /// <summary>
        /// Word and PowerPoint add fields to the document; the ribbon offers this only there.
        /// </summary>
        public virtual void AddFields()
        {
        }

        /// <summary>
        /// Default treats every selection as a new one.
        /// </summary>
        protected virtual bool IsSameSelection()
        {
            return false;
        }

        /// <summary>
        /// Default selects nothing; hosts select the named control in the document.
        /// </summary>
        protected virtual void SelectContent(string controlName)
        {
        }

        /// <summary>
        /// Default does nothing after a selection change has been handled.
        /// </summary>
        protected virtual void ProcessEvents_Post(object state)
        {
        }
    }
}
