using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Designer of a cache formula: the formula designer with the cache formula pane in the output
    /// option slot, as AtlasUserControlCacheTopNFormula does for TopN caches.
    /// </summary>
    public class AtlasUserControlCacheFormula : AtlasUserControlBaseDesignFormula
    {
        private readonly AtlasUserContentControlCacheFormula _cacheFormula;

        public AtlasUserControlCacheFormula(AIState aiState)
            : base(aiState)
        {
            _cacheFormula = new AtlasUserContentControlCacheFormula(this);
            _cacheFormula.IPanel = DesignControl[AtlasContentControlType.OutputOption].IPanel;
            DesignControl[AtlasContentControlType.OutputOption] = _cacheFormula;

            NavigationPaneSet(DesignControl[AtlasContentControlType.OutputOption]);

            Content = MainGrid;

            QueryType = QueryType.Cache;
        }
    }
}
