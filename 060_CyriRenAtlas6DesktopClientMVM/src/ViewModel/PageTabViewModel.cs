/*
 * Tab entry for one page: it keeps the page, copies its title at creation and stores a
 * title-change callback.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs;
using CommonServiceLocator;
using System;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class PageTabViewModel : TabViewModel
    {
        public ISimpleIoc Ioc
        {
            get;
            set;
        }

        private Action<PageViewModel, string> TitleChangeCallback { get; set; }

        public PageViewModel Page { get; set; }

        public PageTabViewModel(ISimpleIoc ioc, PageViewModel page, Action<PageViewModel, string> titleChangeCallback)
        {
            Ioc = ioc;
            TitleChangeCallback = titleChangeCallback;

            Page = page;
            // The page must be non-null. The title is copied once, so this constructor alone does
            // not keep it in sync with later page edits.
            Title = page.Title;
        }

        public MainViewModel Main
        {
            get
            {
                // Resolved from the container on every read rather than cached.
                return Ioc.GetInstance<MainViewModel>();
            }
        }
    }
}
