/*
 * Initializes the MVVM Light dispatcher helper once, in the static constructor, before any App
 * instance or window is created.
 */
namespace CyriRen.Atlas.DBDesigner
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.")]
    public partial class App
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        static App()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        }
    }
}
