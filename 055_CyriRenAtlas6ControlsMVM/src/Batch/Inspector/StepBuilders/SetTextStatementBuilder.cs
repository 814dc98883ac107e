/*
 * Edits a set-text step through working copies of the target control name and the text. These are
 * copied from the statement on construction and written back only in Build. PickCommand asks the
 * host, through the pick callback, for a control and takes any non-empty answer. A step can be
 * built only once a control name is set.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    public class SetTextStatementBuilder : StatementBuilderBase
    {
        private string _controlName;

        private string _text;

        public SetTextStatementBuilder(IAtlasController atlas, SetTextStatementViewModel statement,
            Action<string, Action<string>> pickCallback)
        {
            Statement = statement;
            PickCallback = pickCallback;

            if (atlas != null)
            {
                // Help is attached only when a controller is given, so instances built without
                // one, such as Sample, have none.
                Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Batch.SetTextStep);
            }

            if (Statement != null)
            {
                Text = Statement.Text;
                ControlName = Statement.ControlName;
            }
        }

        public SetTextStatementViewModel Statement { get; set; }

        public override StatementViewModel Build()
        {
            // Build returns the same statement instance it was given, now updated, rather than a
            // new one.
            Statement.Text = Text;
            Statement.ControlName = ControlName;
            return Statement;
        }

        public override bool CanBuildStep()
        {
            // Text may be empty or null; only the target control is required.
            return !string.IsNullOrEmpty(ControlName);
        }

        private Action<string, Action<string>> PickCallback { get; set; }

        public RelayCommand PickCommand => new RelayCommand(() => PickCallback.Invoke("Pick control",
            controlName =>
            {
                if (!string.IsNullOrEmpty(controlName))
                    ControlName = controlName;
            }));

        public override string Title => "Text";

        public string ControlName
        {
            get { return _controlName; }
            set { Set(() => ControlName, ref _controlName, value); }
        }

        public string Text
        {
            get { return _text; }
            set { Set(() => Text, ref _text, value); }
        }

        public static SetTextStatementBuilder Sample => new SetTextStatementBuilder(null, new SetTextStatementViewModel(), null);
    }
}
