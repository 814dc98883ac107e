/*
 * Publishes the generated project to SQL Server repository service instances. The constructor
 * lists the instances found under the service utilities' current path whose data platform is
 * SqlServer; project settings arrive later through a broadcast message. On publish, the user's
 * selection is fetched by a request message. Each selected service is then stopped, has its cache
 * deleted, receives the Release build DLL of every generated project, has the AtlasDBProj entry of
 * its Config.xml set to the project file name, and is restarted. Progress goes to the event log
 * and the output pane, and a summary goes to the logs before the view is asked to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class PublishViewModel: ViewModelBase
    {
        #region ctor
        public PublishViewModel()
        {
            // IsServicesSelected is the CanExecute check, so the command stays disabled until at
            // least one service is selected.
            PublishCommand = new RelayCommand(() => PublishProject(), IsServicesSelected);
            // ProjectProperties is set only by this message. A publish needs it first, because
            // ServiceUpdate and OutputFile read its locations.
            Messenger.Default.Register<ProjectProperties>(this, Constants.MessageToken.BroadcastProjectProperties,
                                                          (projectProperties) => ProjectProperties = projectProperties);
            // Filled once here. DBServices is null before this line, and GetServiceSelected checks
            // for that.
            DBServices = new ObservableCollection<ServerConfig>(DBServicesList());
        }
        #endregion

        #region Methods
        private object PublishProject()
        {
            // The wait cursor is disposed when the block ends, whether the publish succeeds or the
            // catch handles an error.
            using(new WaitCursor(this))
            {
                try
                {
                    var appendLogList = new List<string>();
                    // Refreshes SelectedDBServices right before use, so the loop works on the
                    // selection that is current when the command runs.
                    GetServiceSelected();
                    PublishMessage(string.Format("CyriRen.Atlas.DBDesigner.MVM.PublishProject: updating {0} service(s)",SelectedDBServices.Count));
                    foreach (var dbService in SelectedDBServices)
                    {
                        PublishMessage(string.Format("CyriRen.Atlas.DBDesigner.MVM.PublishProject: updating service '{0}'", dbService.InstanceName));
                        // Stopping sits outside the inner try. If it throws, no restart is
                        // attempted, the outer catch reports the error, and the loop ends.
                        ServiceUtils.ServiceStop(dbService, true);
                        try
                        {
                            ServiceUtils.CacheDelete(dbService);
                            ServiceUpdate(dbService);
                        }
                        finally
                        {
                            // Restarts the service even when the cache delete or a file copy
                            // throws. The exception then reaches the outer catch, so later
                            // services are skipped and neither the summary nor the close message
                            // is sent.
                            ServiceUtils.ServiceStart(dbService);
                        }
                        appendLogList.Add(string.Format("Service '{0}' has been updated", dbService.InstanceName));
                        PublishMessage(appendLogList[appendLogList.Count - 1]);
                    }
                    // Reached only when every selected service was updated.
                    Messenger.Default.Send(appendLogList, Constants.MessageToken.AppendToLogs);
                    Messenger.Default.Send(this, Constants.MessageToken.ClosePublishView);
                }
#region exception        
                catch (Exception ex)
                {
                    Messenger.Default.Send(ex, Constants.MessageToken.Exception);
                }
#endregion
            }
            // The returned object carries nothing; the command's lambda discards it.
            return new object();
        }

        private void PublishMessage(string message)
        {
            AtlasEventLog.Write(message);
            // Output-pane lines are prefixed with the local time, while the event log gets the
            // bare message.
            Messenger.Default.Send(DateTime.Now + " " + message, Constants.MessageToken.AppendToOutput);
        }

        private void ServiceUpdate(ServerConfig serverConfig)
        {
            var servicePath = ServiceUtils.CurrentPath();
            foreach (var generatedProjectName in Constants.GeneratedProjectNames)
            {
                var outputFile = OutputFile(generatedProjectName);
                // Swaps the project file's extension for dll. For example, service path C:\Svc,
                // instance Main and project Foo.Data.csproj give C:\Svc\Main\Foo.Data.dll, which
                // the copy below overwrites if present.
                var targetFile = servicePath + '\\' + serverConfig.InstanceName + '\\' + generatedProjectName.Substring(0, generatedProjectName.LastIndexOf('.') + 1) + @"dll";
                PublishMessage(string.Format("CyriRen.Atlas.DBDesigner.MVM.ServiceUpdate: copying '{0}' to '{1}", outputFile, targetFile));
                File.Copy(outputFile, targetFile, true);
            }
            var config = servicePath + '\\' + serverConfig.InstanceName + @"\Config.xml";
            PublishMessage(string.Format("CyriRen.Atlas.DBDesigner.MVM.ServiceUpdate: updating '{0}'", config));
            var doc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while the file
            // loads.
            doc.XmlResolver = null;
            doc.Load(config);
            // The node must exist. SelectSingleNode returns null when the path does not match, and
            // setting InnerText would then throw into PublishProject's catch.
            var node = doc.SelectSingleNode("/AtlasConfiguration/AtlasDBProj");
            node.InnerText = ProjectProperties.AtlasProjectFileName;
            doc.Save(config);
            PublishMessage(string.Format("CyriRen.Atlas.DBDesigner.MVM.ServiceUpdate: updated '{0}'", config));
        }

        private string OutputFile(string generatedProjectName)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(ProjectProperties.GeneratedCodeLocation + '\\' + generatedProjectName);
            // MSBuild project elements live in a namespace, so the XPath below needs the "a"
            // prefix mapped to it to match anything.
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("a", DataAccess.MSBuildNamespace);
            // Takes the OutputPath of the Release|AnyCPU property group only. The Condition text,
            // including its spaces, must match the project file exactly.
            var outputpath = doc.SelectSingleNode(@"/a:Project/a:PropertyGroup[@Condition="" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' ""]/a:OutputPath", nsmgr).InnerText;
            // No separator is added after the output path. An OutputPath of bin\Release\ with
            // project Foo.Data.csproj therefore yields <location>\bin\Release\Foo.Data.dll.
            return ProjectProperties.GeneratedCodeLocation + '\\' + outputpath + generatedProjectName.Substring(0, generatedProjectName.LastIndexOf('.') + 1) + @"dll";
        }

        private bool IsServicesSelected()
        {
            GetServiceSelected();
            // False when no reply has set the list, and false when the selection is empty.
            return SelectedDBServices != null ? !SelectedDBServices.Count.Equals(0) : false;
        }

        private void GetServiceSelected()
        {
            if (DBServices != null)
            {
                // The recipient registered for GetSelectedDBServices runs the callback with the
                // selected items. Each item is cast to ServerConfig, so an item of any other type
                // throws InvalidCastException. SelectedDBServices changes only if the callback
                // runs.
                Messenger.Default.Send(new NotificationMessageAction<IList<object>>(
                                           string.Empty,
                                           (serverConfigList) => SelectedDBServices = serverConfigList.Select(o => (ServerConfig)o).ToList()),
                                       Constants.MessageToken.GetSelectedDBServices);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// List of Atlas entity repository services.
        /// </summary>
        public ObservableCollection<ServerConfig> DBServices { get; private set; }
        /// <summary>
        /// List of Atlas entity repository services the user has selected for updated.
        /// </summary>
        public IList<ServerConfig> SelectedDBServices { get; private set; }
        
        private List<ServerConfig> DBServicesList()
        {
            var dbServiceList =
                ServiceUtils.ServerInstances(ServiceUtils.CurrentPath()).Where(
                    serviceConfig => serviceConfig.DataPlatform.Equals(DataPlatform.SqlServer.ToString())).ToList();
            return dbServiceList;
        }

        #region PublishCommand
        /// <summary>
        /// Publish to database services command.
        /// </summary>
        public RelayCommand
            PublishCommand { get; private set; }
        #endregion

        #region ProjectPropertiesProperty
        /// <summary>
        /// The <see cref="ProjectProperties" /> property's name.
        /// </summary>
        public const string ProjectPropertiesPropertyName = "ProjectProperties";

        private ProjectProperties _projectProperties;

        /// <summary>
        /// Sets and gets the ProjectProperties property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public ProjectProperties ProjectProperties
        {
            get
            {
                return _projectProperties;
            }

            private set
            {
                // Raises PropertyChanged only when a different value arrives.
                if (_projectProperties != value)
                {
                    _projectProperties = value;
                    RaisePropertyChanged(ProjectPropertiesPropertyName);
                }
            }
        }
        #endregion

        #region TestTextProperty
        /// <summary>
        /// The <see cref="TestText" /> property's name.
        /// </summary>
        public const string TestTextPropertyName = "TestText";

        private string _TestText;

        /// <summary>
        /// Sets and gets the TestText property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string TestText
        {
            get
            {
                return _TestText;
            }

            set
            {
                // Raises PropertyChanged only when the text differs.
                if (_TestText != value)
                {
                    _TestText = value;
                    RaisePropertyChanged(TestTextPropertyName);
                }
            }
        }
        #endregion
        #endregion
    }
}
