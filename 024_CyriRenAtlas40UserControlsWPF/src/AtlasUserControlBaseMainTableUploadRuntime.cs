/*
 * Builds the runtime task pane for a main table upload. It reduces the command buttons to Save and
 * Cancel and enables Save according to the licence. It then creates the data source, upload and
 * confirmation panes, registers them, and wires the data source pane's events to the design base's
 * handlers. UploadTransactionUpdated passes a list of written transactions on to every pane that
 * can show it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Task pane that runs a main table (or table) upload: the data source pane in upload runtime
    /// mode, the upload pane where the user fills the values of the template's columns, and the
    /// confirmation pane with the transactions written. Built like the journal upload's runtime
    /// pane.
    /// </summary>
    public class AtlasUserControlBaseMainTableUploadRuntime : AtlasUserControlBaseDesign, IAtlasUserControlUploadRuntime,
        IUploadSaveTemplate
    {
        private readonly AtlasUserContentControlDataSource _dataSourceControl;
        private readonly AtlasUserContentControlDataUploadRuntime _uploadControl;
        private readonly AtlasUserContentControlDataUploadConfirmation _confirmationControl;

        public AtlasUserControlBaseMainTableUploadRuntime(AIState aiState, QueryType uploadQueryType)
            : base(aiState)
        {
            QueryType = uploadQueryType;

            // The base's buttons are removed, but the Save and Cancel instances are still taken
            // from _commandButton, so their handlers stay attached when they are added back below.
            ButtonsClear();

            Dictionary<CommandButton, Button> commandButtonSubsetTypes = new Dictionary<CommandButton, Button>();
            commandButtonSubsetTypes.Add(CommandButton.Save, _commandButton[CommandButton.Save]);
            commandButtonSubsetTypes.Add(CommandButton.Cancel, _commandButton[CommandButton.Cancel]);

            // Lets the tooltip explaining why Save is disabled appear while the button is off.
            ToolTipService.SetShowOnDisabled(_commandButton[CommandButton.Save], true);

            // As in the journal upload: a runtime licence may run uploads but not save templates.
            try
            {
                if (AtlasLicence.IsRuntimeLicence(base.Client))
                {
                    _commandButton[CommandButton.Save].IsEnabled = false;
                    _commandButton[CommandButton.Save].ToolTip = "Licence does not allow saving.";
                }
                else
                {
                    _commandButton[CommandButton.Save].IsEnabled = true;
                    _commandButton[CommandButton.Save].ToolTip = null;
                }
            }
            catch (Exception ex)
            {
                // If the licence check throws, Save stays disabled, the error text becomes its
                // tooltip, and the error is both shown and logged.
                string text = String.Format("Failed to load licence: {0}", ex.Message);
                MessageBox.Show(text);
                AtlasEventLog.Write(text, ex);

                _commandButton[CommandButton.Save].IsEnabled = false;
                _commandButton[CommandButton.Save].ToolTip = text;
            }

            // The buttons are added only after their enabled state and tooltip are settled.
            ButtonsAdd(commandButtonSubsetTypes);

            _dataSourceControl = new AtlasUserContentControlDataSource(this);
            DesignControl.Add(AtlasContentControlType.DataSource, _dataSourceControl);

            _uploadControl = new AtlasUserContentControlDataUploadRuntime(this, new UploadRuntimeModel(this));
            DesignControl.Add(AtlasContentControlType.DataUpload, _uploadControl);

            _confirmationControl = new AtlasUserContentControlDataUploadConfirmation(this);
            DesignControl.Add(AtlasContentControlType.Confirmation, _confirmationControl);

            // All three panes must be in DesignControl before this call registers them.
            ContentControlAdd(DesignControl);

            _dataSourceControl.LoadSavedQuery += AtlasUserControlBaseDesign_LoadSavedQuery;
            _dataSourceControl.LoadDataSource += AtlasUserControlBaseDesign_LoadDataSource;
            // The pane mode is set only after the load handlers are wired.
            _dataSourceControl.SetDataSourcePaneMode(AtlasUserContentControlDataSource.DataSourcePaneMode.TableUploadRuntime);

            // The upload pane's title is the label of the query type passed in.
            _uploadControl.Title = ClientHelper.GetQueryTypeLabel(uploadQueryType);
        }

        public void UploadTransactionUpdated(List<TransactionLog> uploadTransactions)
        {
            // Every pane in DesignControl that implements IAtlasUserControlUploadRuntime receives
            // the same list; the other panes are skipped.
            foreach (IAtlasUserContentControl designControl in DesignControl.Values)
            {
                if (designControl is IAtlasUserControlUploadRuntime)
                {
                    ((IAtlasUserControlUploadRuntime)designControl).UploadTransactionUpdated(uploadTransactions);
                }
            }
        }

        /// <summary>
        /// This property has no default value and stays null until a caller assigns it.
        /// </summary>
        public CtpAotButtonClick SaveInDocumentTemplate { get; set; }
    }
}
