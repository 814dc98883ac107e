/*
 * Shows a help screen with a fixed title and description, plus a close command that runs the
 * caller's close action and reports any failure through the scheduler's view service.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// A simple view model that lets us display title and help resources to the user.
    /// </summary>
    public class HomeScreenHelpViewModel : ViewModelBase
    {
        public string Title { get; } = Constants.APP_TITLE_VERSION_SHORT;
        public string Text { get; } = Constants.HELP_SCREEN_DESCRIPTION;

        public HomeScreenHelpViewModel(AtlasScheduler scheduler, Action closeAction)
        {
            Scheduler = scheduler;
            CloseAction = closeAction;
        }

        private AtlasScheduler Scheduler { get; set; }

        private Action CloseAction { get; set; }

        /// <summary>
        /// Each read builds a new command; an exception from CloseAction is shown as an error
        /// rather than passed on.
        /// </summary>
        public RelayCommand CloseCommand => new RelayCommand(() =>
        {
            try
            {
                CloseAction();
            }
            catch (Exception e)
            {
                Scheduler.ViewService.ShowError("Failed to close the help screen", e);
            }
        });

        /// <summary>
        /// Both the scheduler and the close action are null here, so only Title and Text are
        /// usable.
        /// </summary>
        public static HomeScreenHelpViewModel Sample => new HomeScreenHelpViewModel(null,null);
    }
}
