/*
 * Edits a refresh step through a working copy of its control name and a mode that says whether all
 * controls or one named control are refreshed. The constructor derives the mode from the
 * statement, and PickCommand and the Mode setter keep the name and mode consistent. Only Build
 * writes the result back into the statement view model, so an edit that is never built leaves the
 * statement unchanged.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    public class RefreshStatementBuilder : StatementBuilderBase
    {
        private string _controlName;

        private RefreshMode _mode;

        public RefreshStatementBuilder(IAtlasController atlas, RefreshStatementViewModel statement,
            Action<string, Action<string>> pickCallback)
        {
            Statement = statement;
            PickCallback = pickCallback;

            if (atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Batch.RefreshStep);
            }

            if (Statement != null)
            {
                ControlName = Statement.ControlName;

                // An empty stored name means refresh everything. For example, "" gives All, while
                // any stored name gives Name.
                if (string.IsNullOrEmpty(ControlName))
                {
                    _mode = RefreshMode.All;
                }
                else
                {
                    _mode = RefreshMode.Name;
                }
            }
        }

        public RefreshStatementViewModel Statement { get; set; }

        private Action<string, Action<string>> PickCallback { get; set; }

        public RelayCommand PickCommand => new RelayCommand(() => PickCallback.Invoke("Pick control to refresh",
            controlName =>
            {
                // An empty pick is ignored. A real name also switches the mode to Name.
                if (!string.IsNullOrEmpty(controlName))
                {
                    ControlName = controlName;
                    Mode = RefreshMode.Name;
                }
            }));

        public override StatementViewModel Build()
        {
            // In All mode an empty name is written, whatever name is still held.
            if (Mode == RefreshMode.All)
            {
                Statement.ControlName = string.Empty;
            }
            else
            {
                Statement.ControlName = ControlName;
            }

            return Statement;
        }

        public override string Title => "Refresh";

        public override bool CanBuildStep()
        {
            // Only Name mode needs a name. Name with an empty ControlName returns false; All
            // returns true.
            return Mode != RefreshMode.Name || !string.IsNullOrEmpty(ControlName);
        }

        public string ControlName
        {
            get { return _controlName; }
            set { Set(() => ControlName, ref _controlName, value); }
        }

        public static RefreshStatementBuilder Sample => new RefreshStatementBuilder(null, new RefreshStatementViewModel(), null);

        public RefreshMode Mode
        {
            get { return _mode; }
            set
            {
                Set(() => Mode, ref _mode, value);
                // Switching to All discards the chosen name, so switching back to Name needs a new
                // pick before the step can be built.
                if (value == RefreshMode.All)
                {
                    ControlName = string.Empty;
                }
            }
        }
    }
}
