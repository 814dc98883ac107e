// Stand-in for the VSTO runtime's Microsoft.VisualStudio.Tools.Applications.Runtime: the attribute
// that marks an add-in's start object, and the entry point through which the host starts it
// (Initialize, InitializeDataBindings, FinishInitialization, then OnStartup) and shuts it down.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public interface IEntryPoint
    {
        void Initialize(IServiceProvider hostContext);
        void InitializeDataBindings();
        void FinishInitialization();
        void OnStartup();
        void OnShutdown();
    }
}
