/*
 * Hosts the Atlas client inside an Office application as the shared base for its add-ins, covering
 * startup, shutdown, the ribbon and the default document hooks. At startup a WPF Application and a
 * Windows Forms synchronization context are set up, a global service locator is registered,
 * handlers for unhandled errors are attached, and an AtlasController is built from this instance
 * and the ribbon. The controller calls back into OnAtlasInitialized, OnAtlasEnabled and the other
 * hooks, and the ribbon refreshes only once initialization has happened. Most document operations
 * are virtual no-ops or defaults for derived add-ins to override. Query storage goes through the
 * query manager created on initialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
using Microsoft.Office.Core;
using CommonServiceLocator;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Tablet = System.Windows.Input.Tablet;
using CyriRen.Atlas6.DesktopClient.Shared.Services;
using CyriRen.Atlas6.Client.Shared.Proxy;
using System.Threading.Tasks;
using System.Threading;

namespace CyriRen.Atlas6.AddIn.Base
{
    public abstract partial class AddInBase:
        Microsoft.Office.Tools.AddInBase,
        IAddInAtlas,
        IMainWindow,
        ICustomXMLPartsSource,
        IAddInCore,IControlNavigation
    {
        /// <summary>
        /// Forwards to the full constructor with fixed cookie and identifier values.
        /// </summary>
        protected AddInBase(Microsoft.Office.Tools.Factory factory, IServiceProvider serviceProvider)
            : this(factory, serviceProvider, "AddIn", "ThisAddIn") { }

        protected AddInBase(Microsoft.Office.Tools.Factory factory,
              IServiceProvider serviceProvider,
              string primaryCookie,
              string identifier
            )
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
            // Icon lookups ignore case, so resource ids differing only in case share one cached
            // picture.
            _ribbonIconCache = new Dictionary<string, stdole.IPictureDisp>(StringComparer.InvariantCultureIgnoreCase);
            // Saving queries into the document is on by default; SaveQueryInDocument does nothing
            // once this is false.
            IsSupportSaveQuery = true;
        }

        protected void OnAddinStartup()
        {
            try
            {
                // Office hosts have no WPF Application; constructing one makes it
                // Application.Current for WPF resources and dispatching. OnExplicitShutdown keeps
                // it alive when WPF windows close, until OnShutdown calls Shutdown.
                if (Application.Current == null)
                {
                    var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                }

                // Must run before the controller is created, so anything it resolves through the
                // service locator finds IMainWindow, and continuations see the Windows Forms
                // context.
                InitializeSynchronizationContext();

                AppDomain.CurrentDomain.UnhandledException += OnAppDomainException;
                Dispatcher.CurrentDispatcher.UnhandledException += OnDispatcherException;

                // AtlasRibbon is the object made in CreateRibbonExtensibilityObject; if that has
                // not run yet, the controller receives null here.
                _controller = new AtlasController(
                    this,
                    this,
                    new AddInView(),
                    AtlasRibbon,
                    new AtlasIO(),
                    () => ClientService.Client(true)
                    );

                _controller.Initialize();
            }
            catch (System.ServiceModel.EndpointNotFoundException ex)
            {
                // A missing service endpoint is only logged, with no message box, so startup
                // continues quietly without a connected controller.
                AtlasEventLog.Write(ex);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                // Runs in this order: controller, then the WPF Application, then the Office base;
                // a throw at any step ends the sequence there and is only logged.
                Controller.Shutdown();
                if (Application.Current != null)
                {
                    Application.Current.Shutdown();
                }
                base.OnShutdown();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected exception when shutting down addin", ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Logs a WPF dispatcher failure, shows it, then ends the whole host process with exit code
        /// 1, as Environment.Exit does.
        /// </summary>
        private void OnDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var exception = e.Exception;
            var exceptionMessage = string.Format("{0} in WPF's Dispatcher\r\n\r\n{1}\r\n\r\n{2}", ExceptionMessagePrefix, exception.Message, exception.StackTrace);
            AtlasEventLog.Write(exceptionMessage, exception.InnerException, EventLogEntryType.Error);
            if (exception.InnerException != null)
            {
                // The inner exception's full text is put ahead of the outer message and stack so
                // the root cause shows first in the dialog; the log entry above gets only the
                // outer text.
                exceptionMessage = exception.InnerException.ToString() + "\r\n============\r\n" +
                                   exceptionMessage;
            }
            MessageBox.Show(exceptionMessage, AtlasAddInTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(1);
        }

        /// <summary>
        /// ExceptionObject can be any object, so a non-Exception payload gets a short generic
        /// message instead of details; both paths end the process.
        /// </summary>
        private void OnAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                var exceptionMessage = string.Format("{0} on the AppDomain\r\n\r\n{1}\r\n\r\n{2}", ExceptionMessagePrefix, exception.Message, exception.StackTrace);
                AtlasEventLog.Write(exceptionMessage, exception, EventLogEntryType.Error);
                MessageBox.Show(exceptionMessage, AtlasAddInTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(string.Format("{0} on the AppDomain", ExceptionMessagePrefix), "Atlas");
            }
            Environment.Exit(1);
        }

        /// <summary>
        /// Recomputed on each read as "Atlas " followed by the release value; it serves as the
        /// caption for every message box here.
        /// </summary>
        public static string AtlasAddInTitle
        {
            get { return string.Format("Atlas {0}", CyriRen.Atlas6.Common.PCL.AtlasVersion.Release); }
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                // Kept in AtlasRibbon so startup can hand the same ribbon to the controller and
                // RefreshRibbon can reach it later.
                AtlasRibbon = new Ribbon(this);
                return AtlasRibbon;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        public virtual bool IsShowRibbon(string ribbonId)
        {
            return true;
        }

        internal static int OfficeVersion
        {
            // Major product version of the executable hosting the add-in, read from the file
            // version info of the current process's main module.
            get { return FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductMajorPart; }
        }

        public stdole.IPictureDisp GetAtlasIcon(string resourceId)
        {
            stdole.IPictureDisp ipicture;
            // Only successful conversions are cached, so an id with no icon is looked up and
            // converted again on every call and returns null.
            if (!_ribbonIconCache.TryGetValue(resourceId, out ipicture))
            {
                var icon = Resources.Icon(resourceId);
                ipicture = icon == null ? null : ImageConverter.ConvertImage(icon.ToBitmap());
                if (ipicture != null)
                {
                    _ribbonIconCache[resourceId] = ipicture;
                }
            }
            return ipicture;
        }

        public void OnRibbonLoaded()
        {
            RefreshRibbon();
        }

        void RefreshRibbon()
        {
            // Refreshing before OnAtlasInitialized, or before the ribbon's inner object exists, is
            // skipped; the Enabled and Disabled hooks rely on this guard.
            if (IsInitialized && AtlasRibbon != null && AtlasRibbon.AtlasRibbon != null)
                AtlasRibbon.RefreshRibbon();
        }
        public virtual void OnAtlasInitialized()
        {
            try
            {
                // Set first so RefreshRibbon can work even if a later step throws; the query
                // manager made here backs DocumentQueryManager, which is null until then.
                IsInitialized = true;
                AddInQueryManager = new AddinQueryManager(this);

                if (Controller.UserSettings.IsTabletSupported == false)
                {
                    DisableWPFTabletSupport();
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to disable wpf tablet support", ex, EventLogEntryType.Error);
            }
        }

        public CustomXMLParts GetCustomXMLParts()
        {
            return GetActiveCustomXMLParts();
        }

        public virtual void OnAtlasEnabled()
        {
            RefreshRibbon();
        }
        public virtual void OnAtlasDisabled()
        {
            RefreshRibbon();
        }
        public virtual void OnAtlasShutdown()
        {
        }

        static void DisableWPFTabletSupport()
        {
            try
            {
                //Hack - want to disable ink stuff from wpf's board
                TabletDeviceCollection tablets = Tablet.TabletDevices;
                // Reaches WPF's non-public stylus logic through reflection and removes tablet 0
                // until the device list is empty. Without a stylus logic object or tablets nothing
                // happens.
                if (tablets.Count > 0)
                {
                    object stylusLogic = typeof(InputManager).InvokeMember(
                        "StylusLogic",
                        BindingFlags.Instance
                        | BindingFlags.NonPublic
                        | BindingFlags.GetProperty,
                        null, InputManager.Current, null
                        );

                    if (stylusLogic != null)
                    {
                        Type type = stylusLogic.GetType();
                        int count = 0;
                        while (tablets.Count > 0)
                        {
                            type.InvokeMember(
                                "OnTabletRemoved",
                                BindingFlags.InvokeMethod
                                | BindingFlags.Instance
                                | BindingFlags.NonPublic,
                                null, stylusLogic, new object[] { (uint)0 }
                                );
                            count++;
                            // Caps the loop: count reaches 101 after the 101st removal call, so at
                            // most 101 calls are made before giving up with an informational log
                            // entry.
                            if (count > 100)
                            {
                                AtlasEventLog.Write("Failed to disable tablet support. Reached try count.", EventLogEntryType.Information);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected exception when disabling WPF tablet support", ex, EventLogEntryType.Error);
            }
        }

        public void SaveQueryInDocument(ClientQuery query)
        {
            if (IsSupportSaveQuery)
            {
                // The query is stored under its content control title, so two queries with the
                // same title are both saved under one name.
                var contentName = query.ContentControlTitle;

                DocumentQueryManager.SaveQuery(contentName, query);
            }
        }

        public virtual List<CacheDefinition> GetAvailableCaches()
        {
            // Each pair from CachedFormulas becomes a CacheDefinition built from the pair's value,
            // the key's Name and the key itself, with null as the last argument.
            return
                CachedFormulas().Select(pair => new
                {
                    Cache = pair.Key,
                    CacheQuery = pair.Value
                })
                    .Select(i => new CacheDefinition(i.CacheQuery, i.Cache.Name, i.Cache, null)).ToList();
        }

        public IDocumentQueryManager DocumentQueryManager { get { return AddInQueryManager; } }

        public virtual DrillDownContext GetDrillDownContext(object selection)
        {
            // Takes the first query after GetQueriesAtSelection's ordering, so a lookup wins over
            // a formula, which wins over a report; with no query the result is null.
            var query = GetQueriesAtSelection(selection).FirstOrDefault();

            DrillDownContext result = null;
            if (query != null)
            {
                result = new DrillDownContext
                {
                    Query = query
                };
            }
            return result;
        }

        public void CloseWindow()
        {
            throw new System.NotSupportedException("IMainWindow.CloseWindow() is not supported in Office addins");
        }

        public void SetWindowOwner(object childOwner)
        {
            try
            {
                // The cast yields null for anything that is not a WPF Window, and that null is
                // passed on; the virtual overload is empty unless a derived add-in overrides it.
                SetWindowOwner(childOwner as Window);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to set owner window", ex, EventLogEntryType.Error);
            }
        }
        public virtual RunQueryBase GetDropRunner(IDropInfo dropInfo)
        {
            return null;
        }

        public virtual UploadTaskSplitter CreateUploadSplitter()
        {
            return new UploadTaskSplitter(null, null);
        }

        public virtual void RemoveUnusedQueries()
        {
            // Do nothing
        }

        public IAtlasController Controller
        {
            get
            {
                return _controller;
            }
        }

        public TaskScheduler GetUIScheduler()
        {
            // Captured lazily on the first call from the thread's current context, so that call
            // should come from the thread given the Windows Forms context at startup.
            // TaskScheduler.FromCurrentSynchronizationContext throws when no context is set.
            return _uiScheduler ?? (_uiScheduler = TaskScheduler.FromCurrentSynchronizationContext());
        }

        public List<ClientQuery> GetQueriesAtSelection(object selection)
        {
            var result = InternalGetQueriesAtSelection(selection);
            // Groups queries by presentation type with exact type equality, then appends the rest
            // in their original order. Example: [report A, lookup B, other C, formula D] becomes
            // [B, D, A, C].
            var presentationOrder = new[] { typeof(LookupPresentation), typeof(FormulaPresentation), typeof(ReportPresentationBase) };
            var ordered = presentationOrder.SelectMany(type => result.Where(q => q.GetPresentationType() == type)).ToList();
            var remaining = result.Where(q => !ordered.Contains(q));
            return ordered.Concat(remaining).ToList();
        }

        public virtual bool IsSameNamedRange(string address1, string address2)
        {
            // Case-sensitive ordinal comparison; a null first address throws.
            return address1.Equals(address2);
        }

        public virtual string[] GetControlNames()
        {
            return new string[0];
        }

        public virtual string PickRange(string label)
        {
            return "";
        }

        public event Action<object> ValueChanged;

        public event Action<object> SelectionChanged;

        public event Action DocumentOpened;

        public virtual void InsertField(string name)
        {
            throw new NotSupportedException("Not supported");
        }

        public virtual void SetTextContent(string controlName, string text, bool isContextual)
        {
            throw new NotSupportedException("SetTextContent not supported");
        }

        public event Action<IDropInfo> DropSnippet;

        protected void OnDropSnippet(IDropInfo dropInfo)
        {
            // Each raiser checks for subscribers first, since raising an event with none attached
            // would throw.
            if (DropSnippet != null) DropSnippet(dropInfo);
        }

        public virtual ReferenceResolverBase GetReferenceResolver()
        {
            // The resolver receives GetControlValues as a delegate, so it reads control values
            // through this add-in when it runs.
            return new ReferenceResolver(GetControlValues);
        }

        private void InitializeSynchronizationContext()
        {
            // Sets the context for the calling thread only; GetUIScheduler later captures it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var serviceLocator = new SimpleIoc();
            // Replaces the process-wide service locator with a new SimpleIoc container, in which
            // this add-in is the IMainWindow.
            ServiceLocator.SetLocatorProvider(() => serviceLocator);
            serviceLocator.Register<IMainWindow>(() => this);
        }

        protected void OnSelectionChanged(object selection)
        {
            if (SelectionChanged != null) SelectionChanged(selection);
        }

        protected void OnValueChanged(object selection)
        {
            if (ValueChanged != null) ValueChanged(selection);
        }

        protected void OnDocumentOpened()
        {
            if (DocumentOpened != null) DocumentOpened();
        }

        public virtual bool ContentNameExists(string contentName)
        {
            return false;
        }

        public void StartDesktopClient(DesktopClientStartOptions options)
        {
            // The second ResolveControlParameter argument is fixed to true whatever isContextual
            // holds; isFormat is passed through unchanged.
            options.GetControlValues = (control, isContextual, isFormat) => GetControlValues(new ResolveControlParameter(control, true, isFormat));
            options.GetCacheDefinitions = GetAvailableCaches;
            var dialogService = new DialogService();
            dialogService.StartDesktopClient(options);
        }

        protected virtual void SetWindowOwner(Window window)
        {

        }

        public virtual bool IsMasterDetailRefreshSupported
        {
            get { return false; }
        }

        public virtual void OnRenameControl(string oldName, string newName)
        {
        }

        public virtual void OnDeleteControl(string controlName)
        {
        }

        public virtual List<ClientQuery> GetDependentQueries(object selection)
        {
            return new List<ClientQuery>();
        }

        public List<IStyleInspector> GetStyleInspectors()
        {
            return new List<IStyleInspector>();
        }

        public virtual IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries()
        {
            var manager = AddInQueryManager; 
            // Saved queries, upload queries and batch tasks are joined into one list before
            // wrapping. The wrapping Select is lazy, so every enumeration builds new
            // ReplaceQueryConnections objects over that list.
            return manager.GetSavedQueries().Cast<IQuery>().Concat(manager.GetUploadQueries()).Concat(manager.GetBatchTasks()).ToList()
                    .Select(query => new ReplaceQueryConnections(query, AddInQueryManager));
        }

        public virtual CacheOperationsBase CreateCacheOperations(IAtlasController atlas)
        {
            return new CacheOperations(atlas);
        }

        public virtual ICacheFromLocalTable LocalTableCacheBehaviour
        {
            get { return null; }
        }

        public virtual bool IsManualRefresh
        {
            get { return false; }
        }

        public virtual IAddInRefreshLogic GetRefreshLogic()
        {
            // A new refresh logic object is built on every call, bound to the current controller.
            return new AddInRefreshLogic(Controller);
        }

        public virtual QueryDependencyGraph CreateQueryDependencyGraph()
        {
            // The graph is built with AtlasReference.ParseAddIn passed as a delegate.
            return new QueryDependencyGraph(AtlasReference.ParseAddIn);
        }

        public virtual void ManageExcelFunctions()
        {
        }

        public virtual void SnapshotWorkbook()
        {
        }

        public virtual void OnRefreshAtlas()
        {
            try
            {
                // Enables the controller only when it is disabled; a failure is shown to the user
                // in a WPF message box and not rethrown.
                if (!Controller.IsEnabled)
                {
                    Controller.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Failed to initialise Atlas: \r\n" + ex.Message, AtlasAddInTitle,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public virtual ISchedulerRibbonAddIn GetSchedulerService()
        {
            return null;
        }
    }
}
