/*
 * Cache operations whose duplicate covers only the given cache, copying it through the base
 * class's clone, rename and insert steps.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class CacheOperations : CacheOperationsBase
    {
        public CacheOperations(IAtlasController atlas) : base(atlas)
        {
        }

        public override void DuplicateCache(ClientQuery cache)
        {
            DuplicateSingleCache(cache);
        }
    }
}
