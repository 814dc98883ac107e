/*
 * Wraps one run profile as a bindable item: Title reads from that profile, and SelectCommand hands
 * the same profile to the callback given at construction, so the owner learns which profile was
 * chosen.
 */
using GalaSoft.MvvmLight.Command;
using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public class ProfileSelectionCommand
    {
        public ProfileSelectionCommand(RunProfileViewModel profile, Action<RunProfileViewModel> selectedCallback)
        {
            this.Profile = profile;
            this.SelectedCallback = selectedCallback;
        }

        private RunProfileViewModel Profile { get; set; }
        private Action<RunProfileViewModel> SelectedCallback { get; set; }

        public string Title
        {
            get { return this.Profile.Title; }
        }

        public RelayCommand SelectCommand
        {
            get
            {
                // Each read of the property builds a new command, and that command has no
                // can-execute check.
                return new RelayCommand(() =>
                {
                    this.SelectedCallback(this.Profile);
                });
            }
        }
    }
}
