/*
 * Declares the single notification made when a CacheDefinition is selected.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.CacheSelector
{
    public interface ICacheSelectorCallback
    {
        void OnSelectCache(CacheDefinition cache);
    }
}
