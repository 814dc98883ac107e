/*
 * Sets up the journal upload designer with a journal header data source page and a journal upload
 * designer page, and marks queries as JournalUpload. Choosing a header source and a line source
 * builds a query holding both and pushes it to every page.
 */
using System.Windows;
using System.Windows.Controls;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// SaveInDocumentTemplate is a plain auto-property that meets the IUploadSaveTemplate contract
    /// and holds whatever callback the host assigns.
    /// </summary>
    public class AtlasUserControlBaseJournalUpload : AtlasUserControlBaseDesign, IUploadSaveTemplate
    {
        #region Constructors
        public AtlasUserControlBaseJournalUpload(AIState aiState)
            : base(aiState)
        {
            // Set before the pages are built so that BuildQuery stamps this type.
            QueryType = QueryType.JournalUpload;

            AtlasUserContentControlJournalHeaderDataSource ucJD = new AtlasUserContentControlJournalHeaderDataSource(this);
            
            DesignControl.Add(AtlasContentControlType.JournalHeaderDataSource, ucJD);

            AtlasUserContentControlJournalUploadDesigner ucJUD = new AtlasUserContentControlJournalUploadDesigner(this, 
                new JournalUploadDesignModel(Client));
            ucJUD.Title = ClientHelper.GetQueryTypeLabel(QueryType.JournalUpload);

            DesignControl.Add(AtlasContentControlType.JournalHeaderDataUpload, ucJUD);
            ContentControlAdd(DesignControl);

            // The pane mode is set after ContentControlAdd, once the page is registered with the
            // navigation pane.
            ucJD.SetDataSourcePaneMode(AtlasUserContentControlDataSource.DataSourcePaneMode.JournalUploadDesigner);

            ucJD.LoadSavedQuery += new AtlasUserContentControlSavedQueryLoadSavedQuery(AtlasUserControlBaseDesign_LoadSavedQuery);

            ucJD.LoadJournalDataSource +=
                new AtlasUserContentControlJournalHeaderDataSource.JournalLoadDataSourceDelegate(AtlasUserControlBaseJournalUpload_LoadDataSource);
        }

        /// <summary>
        /// The header becomes the query's journal header data source and the lines become an added
        /// data source. Unlike the base LoadDataSource handler, every page receives the query,
        /// including the header page itself.
        /// </summary>
        void AtlasUserControlBaseJournalUpload_LoadDataSource(string connectionName, DataSource header, DataSource lines)
        {
            Query query = new QueryImpl();
            query.DataConnection = new DataConnection() { Name = connectionName };
            query.JournalHeaderDataSource = header;
            query.AddDataSource(lines);

            DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);

            foreach (AtlasContentControlType key in DesignControl.Keys)
            {
                DesignControl[key].QueryUpdated(query);
            }
        }

        #endregion

        public CtpAotButtonClick SaveInDocumentTemplate
        {
            get;
            set;
        }
    }
}
