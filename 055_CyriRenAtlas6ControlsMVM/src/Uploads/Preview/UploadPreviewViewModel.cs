/*
 * Builds a read-only preview of upload data. The constructor pairs each resolved query result with
 * the upload template at the same index and turns it into a DataTable, with columns from the
 * template and one row per result record. If the result has errors, it stores an error message
 * built from the result logs instead. Views bind to TemplateData (one table per template),
 * UploadTitle, IsJournal and HasErrors. The static sample properties construct with null
 * arguments, which skips the constructor body, and then fill the instance through object
 * initializers for design-time display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.BatchUpload;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Preview
{
    public class UploadPreviewViewModel : ViewModelBase
    {
        /// <summary>
        /// Readonly reference with mutable contents: the constructor and the samples' collection
        /// initializers add to this same list, because TemplateData has no setter.
        /// </summary>
        private readonly List<DataTable> _templateData = new List<DataTable>();

        public UploadPreviewViewModel(UploadQuery uploadQuery, ResolveUploadResult result)
        {
            // With either argument null, every property keeps its default and TemplateData stays
            // empty; the sample properties rely on this.
            if (uploadQuery != null && result != null)
            {
                IsJournal = IsJournalUpload(uploadQuery);
                UploadTitle = uploadQuery.Title;
                if (!result.HasErrors)
                {
                    var dataResult = result.Data;
                    // Result i is matched to UploadTemplates[i] by position, so the query needs at
                    // least as many templates as there are data entries, and each entry must be a
                    // QueryResult for the cast below to succeed.
                    for (int i = 0; i < dataResult.Count; i++)
                    {
                        var templates = uploadQuery.UploadTemplates[i];
                        var threeOneSixQueryResult = (QueryResult)dataResult[i];
                        DataTable table = new DataTable();
                        // Columns are created from the template before any row is added, so each
                        // record's values must follow the same column order; assigning an
                        // ItemArray longer than the column count throws ArgumentException.
                        DataTableHelper.AddUploadColumnsToDataTable(templates, table);
                        var values = QueryExtension.AsEnumerable(threeOneSixQueryResult);
                        foreach (var value in values)
                        {
                            DataRow row = table.NewRow();
                            row.ItemArray = value;
                            table.Rows.Add(row);
                        }
                        // Tables are added in template order, so TemplateData[i] always belongs to
                        // template i.
                        TemplateData.Add(table);
                    }
                }
                else
                {
                    // In the error branch no tables are built; HasErrors becomes true when the
                    // returned message is non-empty.
                    ErrorMessage = TransactionLogHelper.GetErrorMessage(result.Logs);
                }
            }
        }
        private static bool IsJournalUpload(UploadQuery uploadQuery)
        {
            if (uploadQuery == null)
                return false;

            // Both journal header and journal line queries count as journal uploads; a null query
            // gives false.
            return uploadQuery.QueryType == QueryType.JournalHeader || uploadQuery.QueryType == QueryType.JournalLine;
        }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// Computed from ErrorMessage on each read, with no change notification of its own.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(ErrorMessage);
        public string UploadTitle { get; set; }
        public bool IsJournal { get; set; }
        public List<DataTable> TemplateData => _templateData;

        #region Sample data

        public static UploadPreviewViewModel SampleMainTable
        {
            get
            {
                try
                {
                    // TemplateData = { ... } is a collection initializer: it calls Add on the
                    // existing list rather than assigning a new one.
                    UploadPreviewViewModel colorizer = new UploadPreviewViewModel(null, null)
                    {
                        UploadTitle = "Upload title",
                        TemplateData = { GenerateSampleDataTable() },

                    };
                    return colorizer;

                }
                catch (Exception e)
                {
                    // Rewraps the failure as a plain Exception whose message is the full text of
                    // the original, so the original exception type is not kept.
                    throw new Exception(e.ToString());
                }
            }
        }
        /// <summary>
        /// Produces 3 columns and 10 rows; row i repeats the same text in every column, e.g. row 3
        /// is "Cell3", "Cell3", "Cell3".
        /// </summary>
        private static DataTable GenerateSampleDataTable()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Column 1"));
            dataTable.Columns.Add(new DataColumn("Column 2"));
            dataTable.Columns.Add(new DataColumn("Column 3"));
            for (int i = 0; i < 10; i++)
            {
                DataRow row = dataTable.NewRow();
                row.ItemArray = new object[] { "Cell" + i, "Cell" + i, "Cell" + i };
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }
        /// <summary>
        /// Journal sample with two identical tables, one per template.
        /// </summary>
        public static UploadPreviewViewModel SampleJournal
        {
            get
            {
                try
                {
                    UploadPreviewViewModel colorizer = new UploadPreviewViewModel(null, null)
                    {
                        UploadTitle = "Upload title",
                        IsJournal = true,
                        TemplateData = { GenerateSampleDataTable(), GenerateSampleDataTable() }
                    };
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        /// <summary>
        /// The message contains "\n", so the view receives two lines; TemplateData stays empty.
        /// </summary>
        public static UploadPreviewViewModel SampleError
        {
            get
            {
                try
                {
                    UploadPreviewViewModel colorizer = new UploadPreviewViewModel(null, null)
                    {
                        UploadTitle = "Upload title",
                        ErrorMessage = "Error message 1\nError message 2"

                    };
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }
        #endregion


    }
}
