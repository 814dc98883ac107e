/*
 * Presents the schedule editor as three tabs, Options, Schedule and Summary, each wrapping the
 * shared editor. The active tab index chooses the help content and whether help is shown, and
 * changing the index raises notifications for both. Applying changes first gathers title, profile
 * and trigger errors into ErrorInfo. It applies only when none remain and reports any exception
 * through the editor's view service.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors
{
    public class TabbedScheduleEditorViewModel: ScheduleEditorBaseViewModel
    {
        public TabNavigation Tabs { get; } = new TabNavigation();

        public ErrorInfoViewModel ErrorInfo { get; } = new ErrorInfoViewModel();

        public TabbedScheduleEditorViewModel(ScheduleEditorViewModel editor, SchedulerDocumentations documentation) : base(editor)
        {
            Documentation = documentation;
            InitializeTabs();
        }

        private SchedulerDocumentations Documentation { get; }

        private void InitializeTabs()
        {
            var profileTab = new TabItemViewModel(Tabs)
            {
                Content = new ScheduleEditorProfileOptions(Editor),
                Title = "Options",
            };

            var repeatTab = new TabItemViewModel(Tabs)
            {
                Content = new ScheduleEditorRepeat(Editor),
                Title = "Schedule",
            };

            var summaryTab = new TabItemViewModel(Tabs)
            {
                Content = new ScheduleEditorSummary(Editor),
                Title = "Summary",
            };

            // The order of adding sets the tab indexes 0, 1 and 2, which ActiveHelp and
            // HelpVisibility map to help pages. Reordering tabs means changing those switches too.
            Tabs.Items.Add(profileTab);
            Tabs.Items.Add(repeatTab);
            Tabs.Items.Add(summaryTab);
        }

        private int _activeTabIndex;

        public static ScheduleEditorViewModel.SampleBuilder Sample => new ScheduleEditorViewModel.SampleBuilder();

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                // The derived help properties are raised after Set so the view rereads them, and
                // they are raised even when the index is unchanged.
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
                RaisePropertyChanged(() => ActiveHelp);
                RaisePropertyChanged(() => HelpVisibility);
            }
        }

        public HelpViewModel ActiveHelp
        {
            get
            {
                // Any other index, for example -1, gives HelpViewModel.Empty.
                switch (ActiveTabIndex)
                {
                    case 0:
                        return Documentation.ProfileSelectionSettings;
                    case 1:
                        return Documentation.JobTriggerSettings;
                    case 2:
                        return Documentation.JobSummarySettings;
                    default:
                        return HelpViewModel.Empty;
                }
            }
        }

        public Visibility HelpVisibility
        {
            get
            {
                // This mirrors the range in ActiveHelp: help shows only for indexes 0 to 2.
                if (ActiveTabIndex < 0 || ActiveTabIndex > 2) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public RelayCommand ApplyChangesCommand
        {
            get
            {
                // Each read builds a new command. Any exception from validation or from applying
                // is reported through ShowError instead of escaping.
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (CanApplyChanges())
                        {
                            Editor.ApplyChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        Editor.ViewService.ShowError("Failed to apply changes", ex);
                    }
                });
            }
        }

        public bool CanApplyChanges()
        {
            // All three checks run before SetErrors, so ErrorInfo lists every problem at once, not
            // just the first.
            string titleError = Editor.GetTitleError();
            string profileError = Editor.ProfileEditor.GetError();
            string triggerError = Editor.TriggerEditor.GetError();

            ErrorInfo.SetErrors(new[] { titleError, profileError, triggerError });
            return !ErrorInfo.HasError;
        }
    }
}
