/*
 * Gives a cache browser the controller as its only member, and through it the cache operations
 * such as rename, duplicate, delete and usage lookup.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.CacheHub
{
    public interface ICacheBrowserCallback
    {
        IAtlasController Atlas { get; }
    }

}
