using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The new query as the wizard's steps build it on a connection's metadata. The step view models
    /// (DataSourceBuilderViewModel, FieldSelectorViewModel, FilterSelectorViewModel, QueryWizard) and
    /// the builder behind the finish step (NewQueryBuilder, whose chart options hold a WPF Dock, over
    /// NewClientQuery's weak-event subscription) don't load under Mono, so the test makes the steps'
    /// calls on the query model and checks it with the finish step's validation; the server query is
    /// made by the builder's own BuildServerQuery step, which loads without them.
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

        /// <summary>The connection step's record of each shipped data service, by the platform its App.config names.</summary>
        [Theory]
        [InlineData("Ax2009", "Microsoft Dynamics - AX 2009")]
        [InlineData("MsSql", "Microsoft SQL Database")]
        [InlineData("Ax7", "Microsoft Dynamics 365 for Operations")]
        [InlineData("CRM2015", "Microsoft Dynamics - CRM 2015")]
        [InlineData("HubSpot", "HubSpot")]
        [InlineData("OLAP2014", "Sales")]
        public void AConnectionShowsItsServicePlatformLabel(string platform, string label)
        {
            var service = new OlapService { InstanceName = "Atlas", BackendCubeName = "Sales", DataPlatform = (DataPlatform)System.Enum.Parse(typeof(DataPlatform), platform) };

            Assert.Equal(label, new ServiceViewModel(service).DataPlatformLabel);
        }

        [Fact]
        public void AListBuiltByTheWizardOnCustTableReturnsItsRows()
        {
            IAtlasController atlas = _ax.Atlas();
            Entity custTable = atlas.EntityByName(AxClientFixture.Connection, "CustTable");
            var table = new NewDataSource { Name = custTable.GetName(), SystemLabel = custTable.GetLabel(), DsType = custTable.DsType };
            var query = new NewQuery { Title = "Customers", Type = QueryPresentationType.ReportList };
            query.Connection = NewDataConnection.Create(new ServiceViewModel(_ax.Service));
            query.SetDataSource(table);
            var account = new NewField(table, custTable.Fields["AccountNum"]);
            query.AddField(account);
            query.AddField(new NewField(table, custTable.Fields["CreditMax"]));
            account.DataProperties.SortOrder = SortOrder.Ascending;
            table.AddFilter(new NewFilter(table, custTable.Fields["AccountNum"]) { Criteria = "C-*" });

            // The finish step's server query, as BuildClientQuery has BuildServerQuery make it (every field at its
            // default Aggregation.Custom), run at the AX service.
            var server = new ServerQuery { DataConnection = query.Connection.BuildModel(), QueryType = QueryType.Value };
            var outputs = new Dictionary<NewField, FieldOutputField>();
            typeof(NewQueryBuilder).GetMethod("BuildServerQuery", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new NewQueryBuilder(atlas), new object[] { server, query, outputs, new Dictionary<FieldOutputField, ServerQuery>() });
            var master = new MasterQuery();
            master.AddServerQuery(server);
            IQueryResult result = _ax.Client.RunQuery(master, false, true);

            var rows = new List<string>();
            result.InitReader();
            while (result.Read())
            {
                rows.Add(string.Join(" ", query.SelectedFields.Select(field => result.GetValue(outputs[field].Key))));
            }
            Assert.Equal(new[] { "C-100 40000", "C-200 5000", "C-300 15000" }, rows);
        }

        /// <summary>
        /// The query inspector asks to discard changes when QueryViewModelComparer finds the edited
        /// query's properties differ from the last loaded ones (its QueryProperties overload, called
        /// here as AreEqual(NewClientQuery) calls it: NewClientQuery doesn't load under Mono).
        /// </summary>
        [Fact]
        public void ARefreshSettingChangedWithoutARecordLimitCountsAsAChange()
        {
            var loaded = new QueryProperties { IsLimitRecord = false, IsManualRefresh = false };
            var edited = new QueryProperties { IsLimitRecord = false, IsManualRefresh = true };
            MethodInfo areEqual = typeof(QueryViewModelComparer).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == "AreEqual" && m.GetParameters()[0].ParameterType == typeof(QueryProperties));

            Assert.False((bool)areEqual.Invoke(new QueryViewModelComparer(), new object[] { loaded, edited }));
        }

        /// <summary>A table of a stored suggestion list, as the table list step shows it on the connection.</summary>
        [Fact]
        public void AStoredTableShowsTheUserLabelItWasSavedWith()
        {
            Entity custTable = _ax.Atlas().EntityByName(AxClientFixture.Connection, "CustTable");

            TableNode node = TableNode.Create(custTable, new DataSourceEntry("CustTable", "Our customers", custTable.DsType.ToString(), custTable.Id), null);

            Assert.Equal("Our customers", node.DisplayLabel);
        }

        /// <summary>A field's chart style given a column series, as the query loader gives it a saved series' type.</summary>
        [Fact]
        public void AFieldChartStyleTakesAColumnSeriesAndOffersItsLabels()
        {
            var style = new ChartFieldStyle { SeriesType = SeriesType.Column };

            Assert.Equal(SeriesType.Column, Assert.Single(style.SupportedTypes));
            Assert.True(style.CanShowLabels);
        }
    }
}
