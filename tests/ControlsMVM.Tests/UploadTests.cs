/*
 * Runs the customer upload from CustomerUploads against a document held in a dictionary and reads
 * CustTable back. One test uploads three good rows; the other shows that a single unparsable value
 * blocks every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// Running an upload as the upload pane's result page does (UploadResultViewModel.RunUpload, a
    /// WPF view model): the controller gathers the rows of the document's ranges
    /// (UploadDataConsolidation), checks and converts every value, and sends the rows to the client
    /// service.
    /// </summary>
    public class UploadTests : IClassFixture<AxClientFixture>, IDisposable
    {
        private readonly CustomerUploads _uploads;

        public UploadTests(AxClientFixture ax)
        {
            _uploads = new CustomerUploads(ax);
        }

        /// <summary>
        /// Closing the host after each test releases its port.
        /// </summary>
        public void Dispose()
        {
            _uploads.Dispose();
        }

        [Fact]
        public void TheRowsOfTheDocumentAreConsolidatedAndUploaded()
        {
            // Rows are formed by position across the ranges: row 2 takes UP-2, Upload two, RET and
            // "2500.5", which is converted for the Real CreditMax field.
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>
            {
                ["AccountNum"] = new object[] { "UP-1", "UP-2", "UP-3" },
                ["Name"] = new object[] { "Upload one", "Upload two", "Upload three" },
                ["CustGroup"] = new object[] { "WHS", "RET", "WHS" },
                ["CreditMax"] = new object[] { "1000", "2500.5", "300" }
            });
            FieldOutputField group;

            ResolveUploadResult result = atlas.RunUploadQuery(CustomerUploads.Upload(out group));

            Assert.Empty(result.Logs.SelectMany(l => l.ErrorMessages.Values.SelectMany(m => m)));
            // Inserted counts are summed over every log the result holds, so three means each row
            // went in once.
            Assert.Equal(3, result.Logs.Sum(l => l.InsertedRecords));
            Assert.Equal(new[] { "UP-1 WHS 1000", "UP-2 RET 2500.5", "UP-3 WHS 300" }, _uploads.Customers("UP-"));
        }

        [Fact]
        public void ARowWithAValueOfTheWrongTypeStopsTheUploadBeforeAnythingIsSent()
        {
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>
            {
                ["AccountNum"] = new object[] { "BAD-1", "BAD-2" },
                ["Name"] = new object[] { "Fine", "Mistaken" },
                ["CustGroup"] = new object[] { "WHS", "WHS" },
                ["CreditMax"] = new object[] { "100", "lots" }
            });
            FieldOutputField group;

            ResolveUploadResult result = atlas.RunUploadQuery(CustomerUploads.Upload(out group));

            Assert.True(result.HasErrors);
            // The message sits under key 1, the index the "lots" row has in each range; BAD-1 is
            // valid yet absent afterwards, so nothing was sent.
            Assert.Equal("Failed to parse lots", result.Logs.Single().ErrorMessages[1].Single());
            Assert.Empty(_uploads.Customers("BAD-"));
        }
    }
}
