/*
 * Holds the main view model and a bindable list of recently modified project summaries, plus a
 * design-time sample.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.DesktopClient.MVM.AddInImpl;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs;
using CommonServiceLocator;
using System;
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class ProjectsNavigationViewModel : ViewModelBase
    {
        public MainViewModel Main { get; set; }

        private ObservableCollection<ProjectFileViewModel> _lastModifiedProjects;

        public ObservableCollection<ProjectFileViewModel> LastModifiedProjects
        {
            get { return _lastModifiedProjects; }
            // The whole collection can be swapped and bindings are notified. Adding or removing
            // items is reported by the ObservableCollection itself.
            set { Set(() => LastModifiedProjects, ref _lastModifiedProjects, value); }
        }

        /// <summary>
        /// Builds a fresh instance on every read through the private constructor, so Main is null
        /// in the sample.
        /// </summary>
        public static ProjectsNavigationViewModel Sample
        {
            get
            {
                try
                {
                    return new ProjectsNavigationViewModel()
                    {
                        LastModifiedProjects = new ObservableCollection<ProjectFileViewModel>()
                        {
                            ProjectFileViewModel.CreateSample("Presentation 1"),
                            ProjectFileViewModel.CreateSample("Presentation 2"),
                            ProjectFileViewModel.CreateSample("Presentation 3")
                        }
                    };
                }
                catch (Exception ex)
                {
                    // Rewraps any failure as a plain Exception carrying the original's full text.
                    // The original exception type is not kept.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public ProjectsNavigationViewModel(MainViewModel main)
        {
            Main = main;
        }

        /// <summary>
        /// Parameterless constructor used only by Sample.
        /// </summary>
        private ProjectsNavigationViewModel()
        {
        }
    }
}
