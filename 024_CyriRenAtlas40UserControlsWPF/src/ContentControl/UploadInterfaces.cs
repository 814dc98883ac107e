using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// A data source of an upload template and the data source it hangs from (null for the
    /// main table).
    /// </summary>
    public class UploadDataSourceRelation
    {
        public DataSource DataSource { get; set; }

        public DataSource ParentDataSource { get; set; }
    }

    /// <summary>
    /// The window that designs an upload column's formula: picks a cell reference or looks up a
    /// field value for a filter.
    /// </summary>
    public interface IUploadDesignerView
    {
        string PickReference();

        string LookupReference(Query query, Field field, string criteria);
    }
}

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// A task pane that can save an upload template into the host document.
    /// </summary>
    public interface IUploadSaveTemplate
    {
        CtpAotButtonClick SaveInDocumentTemplate { get; set; }
    }

    /// <summary>
    /// A pane told of the transactions an upload has written.
    /// </summary>
    public interface IAtlasUserControlUploadRuntime
    {
        void UploadTransactionUpdated(List<TransactionLog> uploadTransactions);
    }
}
