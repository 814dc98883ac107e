using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The new query as the wizard's steps build it on a connection's metadata. The step view models
    /// (DataSourceBuilderViewModel, FieldSelectorViewModel, FilterSelectorViewModel, QueryWizard) and
    /// the builder behind the finish step (NewQueryBuilder, whose chart options hold a WPF Dock, over
    /// NewClientQuery's weak-event subscription) don't load under Mono, so the test makes the steps'
    /// calls on the query model and checks it with the finish step's validation.
    /// </summary>
    public class WizardsQueryTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public WizardsQueryTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        [Fact]
        public void ASummaryOnAPickedTableSumsItsNumericFieldsAndIsReadyOnceItHasFields()
        {
            IAtlasController atlas = _ax.Atlas();
            Assert.Contains(atlas.EntityList(AxClientFixture.Connection), e => e.GetName() == "CustTrans");
            Entity custTrans = atlas.EntityByName(AxClientFixture.Connection, "CustTrans");
            // What the table step (DataSourceBuilderViewModel.SetQueryDataSource) hands on.
            var table = new NewDataSource { Name = custTrans.GetName(), SystemLabel = custTrans.GetLabel(), DsType = custTrans.DsType };

            var query = new NewQuery { Title = "Customer balances", Type = QueryPresentationType.ReportSummary };
            query.Connection = NewDataConnection.Create(new ServiceViewModel(_ax.Service));
            query.SetDataSource(table);
            Assert.Equal(new[] { "Must have at least 1 field" }, NewQueryValidation.CheckServerQuery(query, atlas));

            var account = new NewField(table, custTrans.Fields["AccountNum"]);
            var amount = new NewField(table, custTrans.Fields["AmountMST"]);
            query.AddField(account);
            query.AddField(amount);
            amount.DataProperties.SortOrder = SortOrder.Descending;
            table.AddFilter(new NewFilter(table, custTrans.Fields["TransDate"]) { Criteria = "01.01.2026..31.03.2026" });

            Assert.Empty(NewQueryValidation.CheckServerQuery(query, atlas));
            Assert.Equal(Aggregation.Sum, amount.DataProperties.Aggregation);
            Assert.NotEqual(Aggregation.Sum, account.DataProperties.Aggregation);
            Assert.Equal(new[] { account, amount }, query.SelectedFields);
        }
    }
}
