/*
 * Hosts the fixture's client service object on a free net.tcp port and points a
 * ClientServiceResilientProxy at it. A controller built by Controller therefore sends uploads over
 * the network to the same object the fixture queries directly. Controller's mocked core reads
 * named ranges from a dictionary, and Upload builds the customer upload that reads them. Customers
 * reads CustTable back for checks. The constructor opens the host before any controller exists,
 * and Dispose closes the proxy before the host it talks to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.Controls.MVM;
using Moq;
using TestSupport;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The add-in's controller for uploads of customers from named ranges of a document into the AX
    /// data service. The controller sends uploads only through its pipe proxy to the client service
    /// (ClientServiceResilientProxy); the pipe's client channel doesn't work under Mono, so the
    /// fixture's client service object is hosted on net.tcp and the proxy's channel goes there.
    /// </summary>
    public sealed class CustomerUploads : IDisposable
    {
        private readonly AxClientFixture _ax;
        private readonly ServiceHost<AtlasClientService> _host;
        private readonly ClientServiceResilientProxy _proxy;

        /// <summary>
        /// Each instance takes its own free port, so fixtures built side by side get separate
        /// hosts; the host is open before the proxy is created.
        /// </summary>
        public CustomerUploads(AxClientFixture ax)
        {
            _ax = ax;
            int port = Ports.Free();
            _host = new ServiceHost<AtlasClientService>(ax.Client, new Uri(string.Format("net.tcp://localhost:{0}/", port)));
            _host.AddServiceEndpoint(typeof(IAtlasClientService), Atlas6Service.Binding(), "ClientService");
            // The object-graph limit is raised on both the host's description here and the proxy's
            // channel factory below, so the two ends accept the same size of message.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();
            // Its constructor opens the pipe; the channel is set here instead.
            _proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            // With no constructor run, Proxy is the only state set on the proxy; its address joins
            // the port with the ClientService endpoint the host added.
            _proxy.Proxy = new AtlasClientServiceClient(Atlas6Service.Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/ClientService", port)));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_proxy.Proxy.ChannelFactory);
        }

        /// <summary>The controller over a document whose named ranges hold these values; SetTextContent writes into written.</summary>
        public AtlasController Controller(Dictionary<string, object[]> document, Dictionary<string, string> written = null)
        {
            var core = new Mock<IAddInCore> { DefaultValue = DefaultValue.Mock };
            // A control name found in document resolves to all of its values in order; any other
            // name comes back unresolved with no values.
            core.Setup(c => c.GetReferenceResolver()).Returns(() => new ReferenceResolver(p =>
            {
                var result = new ResolveControlResult();
                object[] values;
                if (document.TryGetValue(p.ControlName, out values))
                {
                    result.IsResolved = true;
                    result.Values.AddRange(values);
                }
                return result;
            }));
            // Each SetTextContent call stores its text under the control name, so a later write to
            // the same name replaces the earlier one.
            core.Setup(c => c.SetTextContent(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>()))
                .Callback((string name, string text, bool contextual) => written[name] = text);
            var addIn = new Mock<IAddInAtlas> { DefaultValue = DefaultValue.Mock };
            addIn.Setup(a => a.CreateUploadSplitter()).Returns(() => new UploadTaskSplitter());
            IAtlasIO io = new AtlasIO();
            // IO reaches the fixture's client directly, while the client factory hands the
            // controller the net.tcp proxy, which is the path uploads take.
            io.Initialize(_ax.Client);
            return new AtlasController(core.Object, addIn.Object, null, new Mock<IAddInRibbon> { DefaultValue = DefaultValue.Mock }.Object, io, () => _proxy);
        }

        /// <summary>An append upload of customers, each column read from the named range of its name.</summary>
        public static UploadQuery Upload(out FieldOutputField group)
        {
            var query = new ServerQuery { QueryType = QueryType.Insert, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var customers = DataSource.Create(DataSourceType.Table, "CustTable");
            query.AddDataSource(customers);
            var template = new UploadTemplate(query);
            var columns = new[] { "AccountNum:String", "Name:String", "CustGroup:String", "CreditMax:Real" };
            // Each entry splits at the colon into field name and type, and the loop index is the
            // column's position: "CreditMax:Real" gives a Real field at column 3 with upload value
            // "=CreditMax".
            for (int i = 0; i < columns.Length; i++)
            {
                string[] nameType = columns[i].Split(':');
                var field = Queries.Output(customers, nameType[0], nameType[1]);
                template.Columns.Add(new UploadColumn(field, i) { UploadValue = "=" + nameType[0] });
            }
            // AccountNum is marked as the unique field; the CustGroup field goes out through group
            // so callers can reach it.
            template.Columns[0].Field.Attributes["UniqueField"] = bool.TrueString;
            group = template.Columns[2].Field;
            var upload = new UploadQuery { Title = "Customers", QueryType = QueryType.Append };
            upload.UploadTemplates.Add(template);
            return upload;
        }

        /// <summary>The customers in AX whose account starts with prefix: account, group and credit limit.</summary>
        public List<string> Customers(string prefix)
        {
            var query = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = AxClientFixture.Connection } };
            var customers = DataSource.Create(DataSourceType.Table, "CustTable");
            query.AddDataSource(customers);
            var master = new MasterQuery(query);
            master.Columns.Add(Column.CreateFieldColumn(query, Queries.Output(customers, "AccountNum", "String", SortOrder.Ascending)));
            master.Columns.Add(Column.CreateFieldColumn(query, Queries.Output(customers, "CustGroup", "String")));
            master.Columns.Add(Column.CreateFieldColumn(query, Queries.Output(customers, "CreditMax", "Real")));
            IQueryResult result = _ax.Client.RunQuery(master, false);
            var rows = new List<string>();
            result.InitReader();
            while (result.Read())
            {
                rows.Add(string.Join(" ", result.GetValue("0"), result.GetValue("1"), result.GetValue("2")));
            }
            // Rows come sorted by account and the prefix filter runs here on the joined text, so
            // it matches the account at the start: "UP-2 RET 2500.5" passes for "UP-".
            return rows.Where(r => r.StartsWith(prefix)).ToList();
        }

        public void Dispose()
        {
            _proxy.CloseProxy();
            _host.Close();
        }
    }
}
