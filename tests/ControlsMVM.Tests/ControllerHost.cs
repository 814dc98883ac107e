using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
using Moq;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The real AtlasController (055) as an Office add-in builds it: the host (core, add-in, view,
    /// ribbon) is a plain double whose document keeps its queries and parameters in 055's
    /// DocumentQueryManager, resolves references to document parameters as the desktop client's
    /// core does, and records what the query runner writes into the document. IO is the real
    /// AtlasIO and the client is the given client service object (048). The host has no view:
    /// IAddInView names WPF message-box types, which Mono cannot load (not even for a proxy), so a
    /// handler that fails ends in a NullReferenceException where it would show its message.
    /// </summary>
    public sealed class ControllerHost
    {
        public ControllerHost(IAtlasClientService client)
        {
            Core = new Mock<IAddInCore> { DefaultValue = DefaultValue.Mock };
            Core.SetupProperty(c => c.IsBusy);
            Core.Setup(c => c.ActiveDocument).Returns((IAddInDocument)null);
            Core.Setup(c => c.GetUIScheduler()).Returns(TaskScheduler.Default);
            Core.Setup(c => c.GetControlNames()).Returns(() => Documents.GetSavedQueries().Select(q => q.ContentControlTitle).ToArray());
            Core.Setup(c => c.GetReferenceResolver()).Returns(() => new ReferenceResolver(ResolveParameter));

            AddIn = new Mock<IAddInAtlas> { DefaultValue = DefaultValue.Mock };
            AddIn.Setup(a => a.HostApplicationType).Returns(HostAppType.Excel);
            AddIn.Setup(a => a.DocumentQueryManager).Returns(Documents);
            AddIn.Setup(a => a.IsMasterDetailRefreshSupported).Returns(true);
            AddIn.Setup(a => a.GetQueryRunner()).Returns(() => new RunQuery(Document));
            AddIn.Setup(a => a.GetRefreshLogic()).Returns(() => new AddInRefreshLogic(Controller));
            AddIn.Setup(a => a.CreateCacheOperations(It.IsAny<IAtlasController>())).Returns((IAtlasController atlas) => new CacheOperations(atlas));
            AddIn.Setup(a => a.CreateQueryDependencyGraph()).Returns(() => new QueryDependencyGraph(AtlasReference.ParseAddIn));

            Ribbon = new Mock<IAddInRibbon> { DefaultValue = DefaultValue.Mock };

            Controller = new AtlasController(Core.Object, AddIn.Object, null, Ribbon.Object, new AtlasIO(), () => client);
        }

        public Mock<IAddInCore> Core { get; }
        public Mock<IAddInAtlas> AddIn { get; }
        public Mock<IAddInRibbon> Ribbon { get; }
        public AtlasController Controller { get; }
        public DocumentQueryManager Documents { get; } = new DocumentQueryManager();
        public WrittenDocument Document { get; } = new WrittenDocument();

        /// <summary>Clicks a ribbon button: the controller's handler runs as the host raises it.</summary>
        public void Click(System.Func<IAddInRibbon, IAddInButton> button)
        {
            Mock.Get(button(Ribbon.Object)).Raise(b => b.Clicked += null);
        }

        private ResolveControlResult ResolveParameter(ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();
            var reference = AtlasReference.ParseAddIn(parameter.ControlName);
            var documentParameter = reference == null ? null : Controller.ResolveParameter(reference.Name);
            if (documentParameter != null)
            {
                result.Values.Add((documentParameter.Value ?? string.Empty).ToString());
            }
            result.IsResolved = documentParameter != null;
            return result;
        }
    }

    /// <summary>What the add-in wrote into the document: each report's rows (columns joined by a space) by its name.</summary>
    public sealed class WrittenDocument : IRunQuery
    {
        public Dictionary<string, List<string>> Reports { get; } = new Dictionary<string, List<string>>();
        public List<string> Errors { get; } = new List<string>();

        /// <summary>Raised after a report is written, with its name, as the host's document changes.</summary>
        public event System.Action<string> Written;

        public void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Errors.Add(error);
            }
            var rows = new List<string>();
            if (result != null)
            {
                result.InitReader();
                while (result.Read())
                {
                    rows.Add(string.Join(" ", result.ColumnNames.Select(c => result.GetValue(c))));
                }
            }
            Reports[query.ContentControlTitle] = rows;
            Written?.Invoke(query.ContentControlTitle);
        }

        public void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            InsertReport(query, result, error, isRefreshing);
        }

        public void InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
        {
        }

        public void InsertLookup(ClientQuery query, string error, bool isRefreshing)
        {
        }
    }
}
