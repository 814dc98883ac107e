// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Common: the base of an application-level
// add-in. The host starts it through IEntryPoint (Initialize, InitializeDataBindings,
// FinishInitialization, OnStartup, which raises Startup) and ends it with OnShutdown (raising
// Shutdown). Host objects (the application) come from the host's service provider. Add-ins keep
// no cached document data, so DataHost is null.
using System;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }

    /// <summary>The document data cache of a document-level customization.</summary>
    public interface IDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public class AddInBase : IEntryPoint, IDisposable
    {
        private IServiceProvider _serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected IDataHost DataHost { get { return null; } }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The ribbon the add-in shows; the base add-in shows none.</summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }

        /// <summary>A host object (such as the application) the host hands in through its service provider.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)_serviceProvider.GetService(type);
        }

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            _serviceProvider = hostContext ?? _serviceProvider;
            Initialize();
        }

        void IEntryPoint.InitializeDataBindings()
        {
            InitializeDataBindings();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnStartup()
        {
            OnStartup();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }

        public virtual void Dispose()
        {
        }
    }
}
