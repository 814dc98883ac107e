/*
 * Turns a HelpBase document into bindable help. HelpViewModel keeps the title, description and a
 * list of source links, HelpSourceViewModel wraps each link with an icon and a command that opens
 * its URL, and HelpViewModelUtility builds view models from an IAtlasController's documentation.
 * Loading goes through LoadHelp, which refills Sources and then assigns Help, whose setter
 * re-announces every derived text and visibility property. Errors from opening a link are reported
 * through the parent's IHelpCallback, which the utility supplies by wrapping the controller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class HelpViewModel : ViewModelBase
    {
        private HelpBase _Help;
        public ObservableCollection<HelpSourceViewModel> Sources { get; set; } = new ObservableCollection<HelpSourceViewModel>();
        public HelpViewModel(IHelpCallback callback, HelpBase help)
        {
            LoadHelp(callback, help);
        }

        public void LoadHelp(IHelpCallback atlas, HelpBase help)
        {
            // Only the first non-null callback is kept; later calls, including those from
            // HelpViewModelUtility.LoadHelp, cannot replace it once it is set.
            if (Callback == null)
                Callback = atlas;

            // Sources is refilled in place rather than replaced, so bindings to this collection
            // instance stay attached across loads.
            Sources.Clear();

            if (help != null)
            {
                foreach (var source in help.Sources)
                {
                    // Sources missing either a title or a URL are dropped, so a help with three
                    // sources of which one has no URL yields two links.
                    if (!string.IsNullOrEmpty(source.Title) && !string.IsNullOrEmpty(source.Url))
                        Sources.Add(new HelpSourceViewModel(this, source));
                }

                // Title changes only when help is non-null; loading null keeps the previous title
                // while HelpVisibility collapses.
                Title = help.Title;
            }
            // Help is assigned last so the notifications its setter raises report the already
            // refilled Sources and the new Title.
            Help = help;
        }

        public string Title { get; set; }

        private HelpBase Help
        {
            get { return _Help; }
            set
            {
                Set(() => Help, ref _Help, value);
                // Visibility is recomputed and the derived properties are re-announced on every
                // assignment, even when Set finds the same reference, because Sources and Title
                // were just reloaded independently of the Help reference.
                this.HelpVisibility = value != null ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Sources);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => DescriptionVisibility);
                RaisePropertyChanged(() => HelpSourcesVisibility);
                RaisePropertyChanged(() => TitleVisibility);
            }
        }

        public IHelpCallback Callback { get; set; }

        public static HelpViewModel Sample
        {
            get
            {
                var help = new ServiceHelp("Ax7")
                {
                    Description = @"This is a description about the data source for the designer",
                    Sources =
                    {
                        new HelpSource () {Title = "Watch a demo for this data source", Icon="YouTube"},
                        new HelpSource () {Title = "Join a discussion on Yammer", Icon="Yammer" },
                        new HelpSource () {Title = "View documentation and download sample reports and templates", Icon="Web" },
                    },
                };

                return new HelpViewModel(null, help) { Title = "Ax7" };
            }
        }

        public string Description { get { return Help?.Description; } }
        public Visibility TitleVisibility { get { return string.IsNullOrEmpty(Title) ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility DescriptionVisibility { get { return string.IsNullOrEmpty(Description) ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility HelpSourcesVisibility { get { return !Sources.Any() ? Visibility.Collapsed : Visibility.Visible; } }

        private Visibility _helpVisibility;
        public Visibility HelpVisibility
        {
            get
            {
                return _helpVisibility;
            }
            set
            {
                Set(() => HelpVisibility, ref _helpVisibility, value);
            }
        }

        /// <summary>
        /// A view model over null help: no sources, no title, and the whole help area collapsed.
        /// </summary>
        public static HelpViewModel Empty { get { return new HelpViewModel(null, null) { HelpVisibility = Visibility.Collapsed }; } }

        public static HelpViewModel CreateEntityHelp(IAtlasController atlas, DataPlatform dataPlatform, string entityName)
        {
            return HelpViewModelUtility.CreateEntityHelp(atlas, dataPlatform, entityName);
        }

        public static HelpViewModel CreateFeatureHelp(IAtlasController atlas, string featureCode)
        {
            return HelpViewModelUtility.CreateFeatureHelp(atlas, featureCode);
        }

        public static void LoadHelp(HelpViewModel target, IAtlasController atlas, HelpBase loadFrom)
        {
            HelpViewModelUtility.LoadHelp(target, atlas, loadFrom);
        }
    }

    public class HelpSourceViewModel : ViewModelBase
    {
        public HelpViewModel Parent { get; set; }
        public HelpSource Source { get; set; }

        public HelpSourceViewModel(HelpViewModel parent, HelpSource source)
        {
            Parent = parent;
            Source = source;

            DocumentationIcon icon;
            // The icon name is parsed ignoring letter case; a missing or unrecognised name falls
            // back to Web.
            if (!Enum.TryParse(source.Icon, true, out icon))
                icon = DocumentationIcon.Web;

            Icon = icon;
        }

        public string Title { get { return Source?.Title; } }
        public string Url { get { return Source?.Url; } }

        public DocumentationIcon Icon { get; set; }

        public GalaSoft.MvvmLight.Command.RelayCommand VisitSourceUrlCommand
        {
            get
            {
                // Each read of this property builds a new command, which can run only while Url is
                // non-empty.
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        // Process.Start hands the URL to the shell; any exception it throws is
                        // caught here so it does not escape the command.
                        System.Diagnostics.Process.Start(Url);
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = $"Failed to visit help source url '{Title}' ({Url}): {ex.Message}";
                        // The error goes to the parent's callback when one exists, otherwise to
                        // the event log, so a view model built with a null callback still records
                        // the failure.
                        if (Parent != null && Parent.Callback != null)
                            Parent.Callback.ShowErrorMessage(errorMessage, ex);
                        else
                            CyriRen.Atlas6.Common.AtlasEventLog.Write(errorMessage, ex, System.Diagnostics.EventLogEntryType.Error);
                    }
                },
                () => !string.IsNullOrEmpty(Url));
            }
        }
    }

    public static class HelpViewModelUtility
    {
        /// <summary>
        /// Adapts an IAtlasController to IHelpCallback by forwarding error messages to the
        /// controller.
        /// </summary>
        class AtlasHelpCallback : IHelpCallback
        {
            public AtlasHelpCallback(IAtlasController atlas)
            {
                Atlas = atlas;
            }

            private IAtlasController Atlas { get; }

            void IHelpCallback.ShowErrorMessage(string errorMessage, params Exception[] exception)
            {
                Atlas.ShowErrorMessage(errorMessage, exception);
            }
        }

        public static HelpViewModel CreateEntityHelp(IAtlasController atlas, DataPlatform dataPlatform, string entityName)
        {
            // Returns null, not HelpViewModel.Empty, when the controller is missing or the entity
            // name is empty, unlike CreateFeatureHelp.
            if (atlas != null && !string.IsNullOrEmpty(entityName))
            {
                // The data platform is passed to the documentation lookup by its enum name.
                var entityHelp = atlas.GetDocumentation().GetEntity(dataPlatform.ToString(), entityName);

                return new HelpViewModel(new AtlasHelpCallback(atlas), entityHelp);
            }

            return null;
        }

        public static HelpViewModel CreateFeatureHelp(IAtlasController atlas, string featureCode)
        {
            if (atlas != null)
                return new HelpViewModel(new AtlasHelpCallback(atlas), atlas.GetDocumentation().GetFeature(featureCode));
            else
                return HelpViewModel.Empty;
        }
        public static void LoadHelp(HelpViewModel target, IAtlasController atlas, HelpBase loadFrom)
        {
            // The target keeps its existing callback if it already has one, because
            // HelpViewModel.LoadHelp assigns a callback only while Callback is null.
            var callback = new AtlasHelpCallback(atlas);
            target.LoadHelp(callback, loadFrom);
        }
    }

}
