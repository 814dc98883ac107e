/*
 * Hosts the journal upload runtime screen, which offers only Save and Cancel buttons and three
 * content panes: header data source, upload and confirmation. The constructor checks the licence
 * to decide whether Save is enabled, registers each pane in DesignControl under its content
 * control type, and subscribes to the data source pane's events. When the data source pane reports
 * a selected journal header and lines, a fresh query is built and handed only to the upload pane.
 * Upload transaction logs passed to UploadTransactionUpdated are forwarded to every registered
 * pane that implements the upload runtime interface.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
  public class AtlasUserControlBaseJournalUploadRuntime : AtlasUserControlBaseDesign, IAtlasUserControlUploadRuntime, 
    IUploadSaveTemplate
  {
    private readonly AtlasUserContentControlJournalHeaderDataSource _dataSourceControl;
    private readonly AtlasUserContentControlJournalUploadRuntime _uploadControl;
    private readonly AtlasUserContentControlDataUploadConfirmation _confirmationControl;

    /// <summary>
    /// Create a new instance of AtlasUserControlBaseJournalUploadRuntime.
    /// </summary>
    /// <param name="aiState">A handle to the ProcessingState used to be able to manipulate attributes outside the Office document</param>
    public AtlasUserControlBaseJournalUploadRuntime(AIState aiState)
      : base(aiState)
    {
			// The upload pane's title further down is looked up from this same query type.
			QueryType = QueryType.JournalUpload;

      // The base buttons are removed so that only the Save and Cancel subset built below is shown.
      ButtonsClear();

      // The subset reuses the button instances already held in _commandButton, so the enabled
      // state and tooltip set below apply to the buttons that are added back.
      Dictionary<CommandButton, Button> commandButtonSubsetTypes = new Dictionary<CommandButton, Button>();

      commandButtonSubsetTypes.Add(CommandButton.Save, _commandButton[CommandButton.Save]);
      commandButtonSubsetTypes.Add(CommandButton.Cancel, _commandButton[CommandButton.Cancel]);

      // Without this, WPF would hide the tooltip while Save is disabled, and the user would not
      // see why saving is unavailable.
      ToolTipService.SetShowOnDisabled(_commandButton[CommandButton.Save], true);

      try
      {
        // A runtime licence allows uploading but not saving, so Save is disabled and the reason is
        // put in its tooltip.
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
        // If the licence check throws, the error is shown, logged, and Save is disabled with the
        // error text as its tooltip.
        string text = String.Format("Failed to load licence: {0}", ex.Message);
        MessageBox.Show(text);
        AtlasEventLog.Write(text, ex);

        _commandButton[CommandButton.Save].IsEnabled = false;
        _commandButton[CommandButton.Save].ToolTip = text;
      }

      // Buttons are added only after Save's enabled state has been decided.
      ButtonsAdd(commandButtonSubsetTypes);

			// Each pane is keyed by its content control type; LoadDataSource uses these keys to
			// route a query, and UploadTransactionUpdated walks all of the values.
			_dataSourceControl = new AtlasUserContentControlJournalHeaderDataSource(this);
			this.DesignControl.Add(AtlasContentControlType.JournalHeaderDataSource, _dataSourceControl);

      _uploadControl = new AtlasUserContentControlJournalUploadRuntime(this, new JournalUploadRuntimeModel(this));
      this.DesignControl.Add(AtlasContentControlType.JournalHeaderDataUpload, _uploadControl);

      _confirmationControl = new AtlasUserContentControlDataUploadConfirmation(this);
      this.DesignControl.Add(AtlasContentControlType.Confirmation, _confirmationControl);

      // The whole DesignControl collection is added once all three panes are registered.
      this.ContentControlAdd(DesignControl);

      this._dataSourceControl.LoadSavedQuery += AtlasUserControlBaseDesign_LoadSavedQuery;
      this._dataSourceControl.LoadJournalDataSource += AtlasUserControlBaseJournalUpload_LoadDataSource;

      this._dataSourceControl.SetDataSourcePaneMode(AtlasUserContentControlDataSource.DataSourcePaneMode.JournalUploadRuntime);

      _uploadControl.Title = ClientHelper.GetQueryTypeLabel(QueryType.JournalUpload);
    }

    /// <summary>
    /// Called when the new journal header dataset is select, typically via
    /// the data source pane
    /// </summary>
    /// <param name="connectionName"></param>
    /// <param name="header"></param>
    /// <param name="lines"></param>
    private void AtlasUserControlBaseJournalUpload_LoadDataSource(string connectionName, DataSource header, DataSource lines)
    {
      // The query is assembled from the event arguments: the header source becomes
      // JournalHeaderDataSource and the lines source is added as an ordinary data source.
      Query query = new QueryImpl();

      query.DataConnection = new DataConnection() { Name = connectionName };
      query.JournalHeaderDataSource = header;
      query.AddDataSource(lines);

      // The query's DataConnection carries only the name, so the full connection is fetched from
      // the client by that name.
      this.DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);

      // Only the JournalHeaderDataUpload pane receives the new query; the data source and
      // confirmation panes are left unchanged.
      foreach (AtlasContentControlType type in this.DesignControl.Keys)
      {
        switch (type)
        {
          case AtlasContentControlType.JournalHeaderDataUpload:
            this.DesignControl[type].QueryUpdated(query);
            break;
        }
      }
    }

    public void UploadTransactionUpdated(List<TransactionLog> uploadTransactions)
    {
      // Panes that do not implement IAtlasUserControlUploadRuntime are skipped, and each matching
      // pane receives the same list instance.
      foreach (IAtlasUserContentControl designControl in this.DesignControl.Values)
      {
        if (designControl is IAtlasUserControlUploadRuntime)
        {
          ((IAtlasUserControlUploadRuntime)designControl).UploadTransactionUpdated(uploadTransactions);
        }
      }
    }

    /// <summary>
    /// Plain auto-property; nothing in this class reads it or sets it.
    /// </summary>
    public CtpAotButtonClick SaveInDocumentTemplate { get; set; }
  }
}
