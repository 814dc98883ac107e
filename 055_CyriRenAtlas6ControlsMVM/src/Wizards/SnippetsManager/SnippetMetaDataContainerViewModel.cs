/*
 * Subclasses SnippetMetaDataViewModel without adding members, passing the controller, snippet and
 * callback straight to the base; the base's Sample returns this type.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetMetaDataContainerViewModel : SnippetMetaDataViewModel
    {
        public SnippetMetaDataContainerViewModel(IAtlasController atlas, AtlasSnippet snippet, Action<AtlasSnippet> completedCallback) : base(atlas, snippet, completedCallback)
        {
        }
    }
}
