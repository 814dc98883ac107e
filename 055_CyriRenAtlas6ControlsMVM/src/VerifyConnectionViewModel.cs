using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient.WPF;

namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Checks the connection names used by a set of queries against the controller's service list
    /// and, when needed, drives a dialog where each name is mapped to a service before the queries
    /// are rewritten. VerifyConnections copies the callbacks from a VerifyConnectionParameter.
    /// LoadConnections then groups queries by connection name and auto-matches them. Finally either
    /// the fix callback receives this view model or the verified callback fires at once.
    /// ReplaceConnections rewrites the affected queries, reports through the stored callbacks and
    /// calls CloseAction.
    /// </summary>
    public class VerifyConnectionViewModel : ViewModelBase
    {
        public VerifyConnectionViewModel(IAtlasController atlas)
        {
            Atlas = atlas;
            if (Atlas != null)
            {
                // A failure while reading the service list is rethrown with context. A null
                // controller leaves ValidServices unset, so it must be assigned before
                // LoadConnections runs, as Sample does.
                try
                {
                    ValidServices = Atlas.Services;
                }
                catch (Exception exception)
                {
                    throw new Exception("Unexpected exception while retrieving valid connections", exception);
                }
            }
        }

        /// <summary>
        /// These are copied from the parameter in VerifyConnections and invoked later by
        /// VerifyConnections or ReplaceConnections.
        /// </summary>
        private Action<IList<ReplaceConnectionParameter>> ConnectionsReplacedCallback { get; set; }
        public Action<VerifyConnectionViewModel> ShowFixConnectionCallback { private get; set; }
        private Action<Boolean> ConnectionsVerifiedCallback { get; set; }

        public List<ConnectionGroup> Connections { get; set; }

        /// <summary>
        /// Rebuilds Connections from scratch. Null queries are skipped, each group is auto-matched
        /// against ValidServices, and IsError marks groups left without a target.
        /// </summary>
        private void LoadConnections(IEnumerable<IReplaceQueryConnections> replaceConnectionItems)
        {
            var replacedConnectionList = replaceConnectionItems.Where(
                                                    item => item != null).Select(
                                                        item => new QueryItem(item));
            // Blank or whitespace names are dropped. The remaining names are grouped across
            // queries. For example, query P using X, X, Y and query Q using X give groups X→[P, Q]
            // and Y→[P]. Because names are already distinct per query, a group never lists the
            // same query twice.
            var connectionList =
                from groupedItems in
                    (from item in
                        from queryItem in replacedConnectionList
                        from connection in queryItem.UniqueConnections
                        where !String.IsNullOrWhiteSpace(connection.Name)
                        select connection
                        group item by item.Name)
                select
                    new ConnectionGroup(groupedItems.Key,
                        (from con in groupedItems.AsEnumerable() select con.Query).ToList(), this);
            Connections = connectionList.ToList();

            // The first service whose EqualsConnection accepts the group's name becomes its
            // target. Groups with no such service keep a null target.
            var autoMatchedConnections = from connection in Connections
                                        let service = ValidServices.Find(service =>
                                                service.EqualsConnection(connection.OriginalConnectionName))
                                        where service != null
                                        select new {Connection = connection, Service = service};

            foreach (var match in autoMatchedConnections)
            {
                match.Connection.TargetServiceName = match.Service.Name;
            }

            // This must run after auto-matching: a group is in error exactly when no service was
            // found for it.
            foreach (var connection in Connections)
            {
                connection.IsError = string.IsNullOrEmpty(connection.TargetServiceName);
            }

            var unmatchedConnections = from unmatched in Connections
                                       where unmatched.IsError
                                       select unmatched;

            // This searches again for each group still in error and assigns the first accepted
            // service's name. IsError is left as set above, so enumerating the deferred query is
            // not disturbed.
            foreach (ConnectionGroup connection in unmatchedConnections)
            {
                var matchingServiceName =
                    ValidServices.FirstOrDefault(service => service.EqualsConnection(
                        connection.OriginalConnectionName));
                if (matchingServiceName != null)
                {
                    connection.TargetServiceName = matchingServiceName.Name;
                }
            }
        }

        /// <summary>
        /// Builds an instance with fixed data: three groups, two in error and one matched to the
        /// first sample service. The service factory runs twice, so the target name and
        /// ValidServices come from separate but equal lists.
        /// </summary>
        public static VerifyConnectionViewModel Sample
        {
            get
            {
                try
                {
                    Func<IList<ServiceViewModel>> serviceThunk = () =>
                    {
                        Service[] services =
                        {
                            new AxService {InstanceName = "Ax2012", DataPlatform = DataPlatform.Ax2012},
                            new AxService {InstanceName = "Ax2012R2", DataPlatform = DataPlatform.Ax2012R2},
                            new CrmService {InstanceName = "crm"}
                        };
                        return services.Select(s => new ServiceViewModel(s)).ToArray();
                    };

                    VerifyConnectionViewModel viewModel = new VerifyConnectionViewModel(null);
                    viewModel.Connections = new List<ConnectionGroup>()
                    {
                        new ConnectionGroup("localhost", new List<QueryItem>(), viewModel)
                        {
                            IsError = true
                        },
                        new ConnectionGroup("localcrm", new List<QueryItem>(), viewModel)
                        {
                            IsError = true
                        },
                        new ConnectionGroup("Ax2012", new List<QueryItem>(), viewModel)
                        {
                            IsError = false,
                            TargetServiceName = serviceThunk()[0].Name
                        }
                    };
                    viewModel.ValidServices = serviceThunk().ToList();

                    return viewModel;
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.ToString());
                }
            }
        }

        public List<ServiceViewModel> ValidServices { get; set; }

        private IAtlasController Atlas { get; }

        public RelayCommand ReplaceConnectionCommand => new RelayCommand(ReplaceConnections,
            () => CanReplaceConnections);

        /// <summary>
        /// Replacement is allowed when every group is either already fine or has a chosen target. A
        /// group in error with an empty TargetServiceName blocks the command.
        /// </summary>
        public Boolean CanReplaceConnections => Connections.All(c => !c.IsError || c.IsMatched);

        /// <summary>
        /// The busy cursor wraps the whole operation. On failure the error is shown, and neither
        /// callback nor CloseAction is invoked.
        /// </summary>
        public void ReplaceConnections()
        {
            using (new BusyCursor())
            {
                try
                {
                    List<ReplaceConnectionParameter> replacements = new List<ReplaceConnectionParameter>();
                    List<QueryItem> affectedQueries = new List<QueryItem>();

                    // Only matched groups whose target differs from the original name produce a
                    // replacement. The comparison is exact and case-sensitive. For example,
                    // X→"svc1" yields (X, svc1), while Y→"Y" yields nothing and keeps its current
                    // IsError.
                    var matchedConnections = Connections.Where(
                                                connection => connection.IsMatched &&
                                                              !connection.OriginalConnectionName.Equals(
                                                                  connection.TargetServiceName));
                    foreach (var connection in matchedConnections)
                    {
                        connection.IsError = false;
                        var newName = connection.TargetServiceName;
                        replacements.Add(new ReplaceConnectionParameter(connection.OriginalConnectionName, newName));
                        affectedQueries.AddRange(connection.Queries);
                    }

                    // A query shared by several groups is added once per group. Distinct, using
                    // reference equality on QueryItem, makes ReplaceAll run once per query with
                    // the full replacement list.
                    affectedQueries = affectedQueries.Distinct().ToList();

                    if (affectedQueries.Any())
                    {
                        // The refresh logic's DisableEvents receives the whole rewrite loop as one
                        // action. This step is skipped when no query is affected.
                        Atlas.AtlasAddIn.GetRefreshLogic().DisableEvents(() =>
                        {
                            foreach (var queryItem in affectedQueries)
                            {
                                queryItem.Query.ReplaceAll(replacements);
                            }
                        });
                    }

                    // The replaced callback gets the list even when it is empty. The verified
                    // result is true only if no group is still in error.
                    ConnectionsReplacedCallback?.Invoke(replacements);
                    ConnectionsVerifiedCallback?.Invoke(Connections.All(c => !c.IsError));

                    IsBusy = false;
                    CloseAction?.Invoke();
                }
                catch (Exception e)
                {
                    Atlas.View.ShowErrorMessage("Unexpected error while replacing connections", e);
                }
            }
        }

        public Action CloseAction { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        /// <summary>
        /// Verifies queries with the standard wiring: a needed fix opens the data-source dialog,
        /// replacements are reported as an info message, and the verified result goes to the
        /// caller's callback. The dialog is shown only when some connection is unresolved.
        /// </summary>
        public static void VerifyConnection(IEnumerable<IQuery> queries, Action<Boolean> onConnectionVerifiedCallback,
            IAtlasController atlas)
        {
            VerifyConnectionViewModel viewModel = new VerifyConnectionViewModel(atlas);
            VerifyConnectionParameter option = new VerifyConnectionParameter(queries)
                        .OnNeedToFixConnection(verifyViewModel =>
                        {
                            atlas.ShowVerifyConnectionDialog(verifyViewModel, 
                                CyriRen.Atlas6.Common.PCL.AtlasLabel.Instance.ManageDataSources,
                                CyriRen.Atlas6.Common.PCL.AtlasLabel.Instance.DataSourcesInDocument);
                        })
                        .OnConnectionsVerified(onConnectionVerifiedCallback)
                        .OnConnectionsReplaced(replacements =>
                        {
                            // Each pair becomes a line, for example " Updated connection X to
                            // svc1". Lines are joined with CRLF, and an empty list gives an empty
                            // message.
                            var updateOutput = from connectionItem in replacements
                                               let originalName = connectionItem.OldName
                                               let newName = connectionItem.NewName
                                               select $" Updated connection {originalName} to {newName}";
                            string message = string.Join("\r\n", updateOutput);
                            atlas.View.ShowInfoMessage(message);
                        })
                        .AlwaysShowDialog(false);

            viewModel.VerifyConnections(option);
        }

        /// <summary>
        /// Stores the callbacks before loading, because the dialog path later relies on them in
        /// ReplaceConnections. The result reflects error flags after the fix callback returns. On
        /// the direct path it matches the true passed to the verified callback.
        /// </summary>
        public bool VerifyConnections(VerifyConnectionParameter option)
        {
            ConnectionsVerifiedCallback = option.ConnectionsVerifiedCallback;
            ShowFixConnectionCallback = option.FixConnectionCallback;
            ConnectionsReplacedCallback = option.ConnectionsReplacedCallback;
            LoadConnections(option.ConnectionItems);

            bool isAllConnectionsVerified = Connections.All(connection => !connection.IsError);
            // Showing the dialog defers the verified callback to ReplaceConnections. Only the
            // direct path reports true immediately.
            if (option.IsAlwaysShowDialog || !isAllConnectionsVerified)
            {
                ShowFixConnectionCallback?.Invoke(this);
            }
            else
            {
                ConnectionsVerifiedCallback?.Invoke(true);
            }
            return Connections.All(connection => !connection.IsError);
        }
    }
}
