// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Common: the ribbons of an add-in
// (RibbonCollectionBase, made by the host's RibbonFactory), and the factory the host hands an add-in.
using System;

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }

    public class RibbonFactoryClass : RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        internal RibbonFactory Factory { get; }
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>What the host hands an add-in to make its task panes and ribbons with.</summary>
    public class FactoryClass : Factory
    {
        private readonly Ribbon.RibbonFactory _ribbonFactory = new Ribbon.RibbonFactoryClass();

        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return _ribbonFactory;
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollectionClass();
        }
    }
}
