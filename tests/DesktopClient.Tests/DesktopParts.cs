using System.IO;
using System.Threading;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.AddInImpl;
using GalaSoft.MvvmLight.Ioc;
using TestSupport;

namespace DesktopClient.Tests
{
    /// <summary>
    /// The parts MainViewModel's constructor builds, built the same way: 060's AddInCore, AddInAtlas
    /// and AddInRibbon under 055's AtlasController, with 051's AtlasIO and the client from 047's
    /// ClientService. MainViewModel itself can't be built under Mono (its constructor installs a
    /// DispatcherSynchronizationContext, which Mono's WindowsBase doesn't implement), so the UI
    /// thread's context is a plain one; and the view is null, as no IAddInView can load under Mono
    /// (its ShowMessage names PresentationFramework's message-box types).
    /// </summary>
    public sealed class DesktopParts
    {
        public DesktopParts(string folder)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Ioc = new SimpleIoc();
            AddInCore = new AddInCore(Ioc);
            AddInAtlas = new AddInAtlas(Ioc);
            Controller = new AtlasController(AddInCore, AddInAtlas, null, new AddInRibbon(), new AtlasIO(), () => ClientService.Client(true));
            Workspace = new Workspace(Directory.CreateDirectory(Path.Combine(folder, System.Guid.NewGuid().ToString("N"))));
        }

        public SimpleIoc Ioc { get; }
        public AddInCore AddInCore { get; }
        public AddInAtlas AddInAtlas { get; }
        public AtlasController Controller { get; }
        public Workspace Workspace { get; }

        /// <summary>A presentation of one canvas page ("Sales") holding a report of a customer's vouchers.</summary>
        public static Project SalesProject(string name)
        {
            var project = new Project { Name = name, ProjectType = ProjectType.Presentation };
            var canvas = new Canvas();
            canvas.DiagramNodes.Add(new DiagramNode { Content = new TableContent { Title = "Vouchers" }, Width = 200, Height = 100 });
            project.Pages.Add(new Page { Title = "Sales", Layout = canvas, IsVisible = true });
            project.ContentIdToPresentationQueryDict["Vouchers"] = Vouchers("Vouchers", "C-100");
            return project;
        }

        public static ClientQuery Vouchers(string title, string account)
        {
            var server = new ServerQuery { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = DesktopHost.Connection } };
            var trans = DataSource.Create(DataSourceType.Table, "CustTrans");
            server.AddDataSource(trans);
            var voucher = Queries.Output(trans, "Voucher", "String", SortOrder.Ascending);
            var range = new FieldString(trans, "AccountNum", account);
            trans.RangeFields.Add(range.Key, range);
            var master = new MasterQuery(server);
            master.Columns.Add(Column.CreateFieldColumn(server, voucher));

            var query = ClientQuery.CreateReport(ReportType.ReportList);
            query.ContentControlTitle = title;
            query.UnionQuery = new UnionQuery();
            query.UnionQuery.AddMasterQuery(master);
            query.UnionQuery.Columns.AddRange(master.Columns);
            return query;
        }
    }
}
