/*
 * Holds the validation messages of an inspector. The messages come from a callback given at
 * construction and are refreshed each time Validate runs.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class InspectorValidation : ViewModelBase
    {
        public ObservableCollection<string> Issues { get; } = new ObservableCollection<string>();

        public InspectorValidation(Func<List<string>> getValidationErrorsCallback)
        {
            GetValidationErrorsCallback = getValidationErrorsCallback;
        }
        private Func<List<string>> GetValidationErrorsCallback { get; }

        /// <summary>
        /// Replaces Issues with the callback's current list and tells bindings that HasIssues
        /// changed. It returns true when problems exist, not when input is valid; a callback
        /// returning two messages leaves two issues and returns true.
        /// </summary>
        public bool Validate()
        {
            Issues.Clear();
            Issues.AddRange(GetValidationErrorsCallback());

            RaisePropertyChanged(() => HasIssues);

            return HasIssues;
        }

        public bool HasIssues
        {
            get { return Issues.Count > 0; }
        }
    }
}
